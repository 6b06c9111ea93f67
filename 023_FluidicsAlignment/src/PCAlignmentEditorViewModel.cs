namespace Fluidics.Alignment;

using System.Windows;
using Cyvirel.NetCoTo.AlignmentAppCore;
using FenteRia;
using Lego.Widgets;
using Mango.WPFWidgets;

/// <summary>
///     Business logic for editor controls.
/// </summary>
public abstract class PCAlignmentEditorViewModel : EditorViewModel
{
    #region Fields

    private BaseWizardVM? wizardVM;

    #endregion

    /// <summary>
    ///     Initializes a new instance of the
    ///     <see cref="PCAlignmentEditorViewModel" /> class.
    /// </summary>
    /// <param name="modalDialogService">The model dialog service.</param>
    /// <param name="dataKitPath">The data kit path.</param>
    protected PCAlignmentEditorViewModel(
        IModalDialogService modalDialogService,
        string dataKitPath) : base(modalDialogService, dataKitPath)
    {
        // Alignment editors never offer the what's-new button.
        this.ShowWhatsNewButton = false;
    }

    /// <summary>
    ///     Gets a value indicating whether this control is able to close.
    /// </summary>
    public override bool AbleToClose =>
        true;

    /// <summary>
    ///     Gets a value indicating whether this control is able to open.
    /// </summary>
    public override bool AbleToOpen =>
        true;

    /// <summary>
    ///     Gets or sets the view model of the wizard, if any.
    /// </summary>
    public BaseWizardVM? WizardVM
    {
        get => this.wizardVM;
        set => this.SetProperty(ref this.wizardVM, value);
    }

    /// <summary>
    ///     A notification that the control is about to be shown.
    /// </summary>
    public override void PrepareToShow()
    {
        if (this.WizardVM is not null)
        {
            // Handlers attach only if a wizard is set at show time; a wizard assigned later stays
            // unhooked until the next show.
            this.WizardVM.PreStepChangeEvent += this.OnWizardPreStepChanged;
            this.WizardVM.StepChangeEvent += this.OnWizardStepChanged;
        }

        base.PrepareToShow();
    }

    /// <summary>
    ///     A notification that the control is about to be hidden.
    /// </summary>
    public override void PrepareToHide()
    {
        base.PrepareToHide();

        // Unhooks from whichever wizard is current now, so replacing WizardVM while shown leaves
        // the old wizard's handlers attached.
        if (this.wizardVM is not null)
        {
            this.wizardVM.PreStepChangeEvent -= this.OnWizardPreStepChanged;
            this.wizardVM.StepChangeEvent -= this.OnWizardStepChanged;
        }
    }

    /// <summary>
    ///     Called when the wizard step changed.
    /// </summary>
    protected virtual void OnWizardStepChanged()
    {
    }

    /// <summary>
    ///     Called when the wizard is *about* to change steps.
    /// </summary>
    protected virtual void OnWizardPreStepChanged()
    {
    }

    /// <summary>
    ///     Shows the keep clear dialog.
    /// </summary>
    /// <returns>True if user agreed to keep the stage clear.</returns>
    protected bool ShowKeepClearDialog()
    {
        bool result = false;

        // The dialog is built and shown on the dispatcher thread, so this may be called from a
        // worker thread; Invoke blocks until the user closes it.
        _ = this.CurrentDispatcher.Invoke(() =>
        {
            var stageDialog = new ClearSystemDialog();
            // A dialog closed without a result counts as a refusal.
            result = stageDialog.ShowDialog() ?? false;
            return result;
        });

        return result;
    }
}
