namespace Fluidics.Alignment;

using System;
using FenteRia;
using Lego.Util;
using static Lego.Util.RobotMovement;
using Lego.Widgets;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Mango.WPFWidgets;

/// <summary>
///     Business logic for the main window.
/// </summary>
public class MainWindowViewModel : BaseViewModel
{
    #region Fields

    /// <summary>
    /// Builds the view model for each ChangeEditorMessage; one builder serves the window's whole
    /// lifetime.
    /// </summary>
    private readonly EditorBuilder editorBuilder;
    private EditorViewModel? contentViewModel;
    private BusyOverlayViewModel? busyOverlayViewModel;

    #endregion

    /// <summary>
    ///     Initializes a new instance of the <see cref="MainWindowViewModel" /> class.
    /// </summary>
    public MainWindowViewModel()
    {
        this.editorBuilder = new EditorBuilder();

        // The weak messenger does not keep this view model alive, so no unregister is needed when
        // the window goes away.
        WeakReferenceMessenger.Default.Register<ChangeEditorMessage>(
            this,
            this.OnChangeEditor);

        this.MoveRobotXYCommand = new RelayCommand<XYDirection>(this.MoveRobotXY);
        this.MoveRobotZCommand = new RelayCommand<ZDirection>(this.MoveRobotZ);
    }

    /// <summary>
    ///     Gets or sets the commmand to move the robot in the XY plane.
    /// </summary>
    public RelayCommand<XYDirection>? MoveRobotXYCommand
        { get; set; }

    /// <summary>
    ///     Gets or sets the commmand to move the robot in the Z plane.
    /// </summary>
    public RelayCommand<ZDirection>? MoveRobotZCommand
        { get; set; }

    /// <summary>
    ///     Gets the view model of the current control.
    /// </summary>
    public EditorViewModel? ContentViewModel
    {
        get => this.contentViewModel;
        private set => this.SetProperty(ref this.contentViewModel, value);
    }

    /// <summary>
    ///     Gets the view model for the "please wait..." background.
    /// </summary>
    public BusyOverlayViewModel? BusyOverlayViewModel
    {
        get => this.busyOverlayViewModel;
        set => this.SetProperty(ref this.busyOverlayViewModel, value);
    }

    /// <summary>
    ///     Hide the current control.
    /// </summary>
    public void HideCurrentControl()
    {
        // Throws if no editor has been shown yet, since ContentViewModel starts null.
        this.ContentViewModel.PrepareToHide();
    }

    /// <summary>
    ///     Checks if the the main window can be closed.
    /// </summary>
    /// <returns>True if the main window can be closed.</returns>
    public bool CheckCanClose()
    {
        // Both view models must be set before this is called; closing is refused while the overlay
        // is busy or the editor objects.
        return !this.BusyOverlayViewModel.IsBusy &&
            this.ContentViewModel.AbleToClose;
    }

    /// <summary>
    ///     The event handler for when the control needs to change editors.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="changeEditorMessage">The message.</param>
    private async void OnChangeEditor(
        object sender,
        ChangeEditorMessage changeEditorMessage)
    {
        EditorViewModel editorViewModel =
            this.editorBuilder.GetEditorViewModel(changeEditorMessage);

        // With no current editor there is nothing to refuse, so the switch depends only on whether
        // the new editor can open.
        if ((this.ContentViewModel?.AbleToClose ?? true) &&
            editorViewModel.AbleToOpen)
        {
            await BusyOverlayUtils.RunWithPleaseWait(
                () =>
                {
                    // Hide runs before the swap so the old editor detaches from its wizard before
                    // the new one attaches.
                    this.ContentViewModel?.PrepareToHide();
                    // Setting the property raises the change notification that replaces the shown
                    // control.
                    this.ContentViewModel = editorViewModel;
                    this.ContentViewModel.PrepareToShow();
                    Log.TraceInformation(
                        $"Changed editor control to " +
                        $"{this.ContentViewModel.GetType().Name}");
                });
        }
    }

    /// <summary>
    ///     The event handler for when a move robot XY command has been
    ///     generated.
    /// </summary>
    /// <param name="direction">The direction.</param>
    private void OnMoveRobotXY(XYDirection direction)
    {
        _ = WeakReferenceMessenger.Default.Send(
            new MoveRobotMessage(direction));
    }

    /// <summary>
    ///     The event handler for when a move robot Z command has been
    ///     generated.
    /// </summary>
    /// <param name="direction">The direction.</param>
    private void OnMoveRobotZ(ZDirection direction)
    {
        // A null XY part makes this a Z-only move.
        _ = WeakReferenceMessenger.Default.Send(
            new MoveRobotMessage(null, direction));
    }

    /// <summary>
    ///     Move the robot in the XY plane.
    /// </summary>
    /// <param name="direction">The direction to move.</param>
    private void MoveRobotXY(XYDirection direction)
    {
        this.OnMoveRobotXY(direction);
    }

    /// <summary>
    ///     Move the robot along the Z axis.
    /// </summary>
    /// <param name="direction">The direction to move.</param>
    private void MoveRobotZ(ZDirection direction)
    {
        this.OnMoveRobotZ(direction);
    }
}
