/*
 * A view model for a wizard that tares a weight station, with a XAML editor control that only
 * loads its markup. It wraps a weight station model and exposes each bottle's weight, each
 * in-range flag and a tare command. While the editor is shown, the instrument is initialized and
 * homed and a thread-pool timer then polls the model once a second. Each poll raises change
 * notifications so that bindings re-read the values. Hiding stops the timer and then shuts the
 * instrument down, and wizard steps decide when taring is enabled and when to leave the editor.
 */
using System;
using System.Windows.Controls;
using AlignmentApp.Core;
using Lego.Widgets;
using Mango.WPFWidgets;

namespace Fluidics.Alignment
{
    public class WeightStationTareVM : PCAlignmentEditorViewModel
    {
        private AlignmentApp.Core.WeightStationTareModel m_weightStationTareModel;
        private System.Threading.Timer m_timer;

        private bool m_enableTareButton;
        private bool m_isBottleLayout2;

        public WeightStationTareVM(IModalDialogService modalDialogService, AlignmentApp.Core.WeightStationTareModel model) : base(modalDialogService, "Weight Station Tare")
        {
            // The model must be stored first, because the LayoutVersion read and the Tare method
            // group below both go through it and would fail on a null model.
            SetWeightStationTareModel(model);

            WizardVM = new BaseWizardVM(new WeightStationTareWizardModel());

            // This is computed once, here. CheckForNewWeight reads LayoutVersion again on every
            // tick, but this flag does not follow later changes.
            IsBottleLayout2 = WeightStationTareModel.LayoutVersion == 2;

            SubViewModels.Add(WizardVM);

            // The command has no can-execute predicate, so it can always run. EnableTareButton is
            // the separate flag for that purpose.
            TareCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(WeightStationTareModel.Tare);

            // The callback-only Timer constructor creates the timer with infinite due time and
            // period, so nothing polls until BeginMeasuringWeightStation calls Change.
            m_timer = new System.Threading.Timer(CheckForNewWeight);
        }

        private AlignmentApp.Core.WeightStationTareModel WeightStationTareModel => m_weightStationTareModel;

        private void SetWeightStationTareModel(AlignmentApp.Core.WeightStationTareModel value) => m_weightStationTareModel = value;

        public override bool AbleToClose => true;

        /// <summary>
        /// Every read of AbleToOpen calls ShowKeepClearDialog, and its result decides whether the
        /// editor opens.
        /// </summary>
        public override bool AbleToOpen => ShowKeepClearDialog();

        public double WeightBuffer => WeightStationTareModel.WeightBuffer;

        public double WeightDIWater => WeightStationTareModel.WeightDIWater;

        public double WeightDmso => WeightStationTareModel.WeightDmso;

        public double WeightWaste => WeightStationTareModel.WeightWaste;

        public double WeightCab1 => WeightStationTareModel.WeightCab1;

        public double WeightCab2 => WeightStationTareModel.WeightCab2;

        /// <summary>
        /// Change notification is raised only when the value actually differs.
        /// </summary>
        public bool EnableTareButton
        {
            get => m_enableTareButton;
            set
            {
                if (m_enableTareButton != value)
                {
                    SetProperty(ref m_enableTareButton, value);
                }
            }
        }

        public bool IsBufferWeightInRange => WeightStationTareModel.IsBufferWeightInRange;

        public bool IsDIWaterWeightInRange => WeightStationTareModel.IsDIWaterWeightInRange;

        public bool IsDmsoWeightInRange => WeightStationTareModel.IsDmsoWeightInRange;

        public bool IsWasteWeightInRange => WeightStationTareModel.IsWasteWeightInRange;

        public bool IsCab1WeightInRange => WeightStationTareModel.IsCab1WeightInRange;

        public bool IsCab2WeightInRange => WeightStationTareModel.IsCab2WeightInRange;

        public bool IsBottleLayout2
        {
            get => m_isBottleLayout2;
            private set => m_isBottleLayout2 = value;
        }

        public bool AllInRange => WeightStationTareModel.AllInRange;

        public CommunityToolkit.Mvvm.Input.RelayCommand TareCommand { get; private set; }

        /// <summary>
        /// The wizard's numeric status is cast straight to the enum. A value with no named member
        /// reaches the default case of OnWizardStepChanged and throws.
        /// </summary>
        private WeightStationTareWizardModel.ProgressState State => (WeightStationTareWizardModel.ProgressState)WizardVM.Status;

        public override void PrepareToHide()
        {
            base.PrepareToHide();

            // Polling stops before shutdown so that later ticks do not call UpdateWeights on a
            // shut-down instrument.
            StopMeasuringWeightStation();

            WeightStationTareModel.ShutdownInstrument();
        }

        public override void PrepareToShow()
        {
            base.PrepareToShow();

            WeightStationTareModel.InitializeAndHome();

            // Polling starts only after InitializeAndHome returns, and the first reading is taken
            // immediately.
            BeginMeasuringWeightStation();
        }

        protected override void OnWizardStepChanged()
        {
            // Taring is enabled only in the RemoveAllBottles step. Beginning and Confirmation
            // disable it, and Completed leaves the editor.
            switch (State)
            {
                case WeightStationTareWizardModel.ProgressState.Beginning:
                    EnableTareButton = false;
                    break;
                case WeightStationTareWizardModel.ProgressState.Completed:
                    MoveToTestEditor();
                    break;
                case WeightStationTareWizardModel.ProgressState.RemoveAllBottles:
                    EnableTareButton = true;
                    break;
                case WeightStationTareWizardModel.ProgressState.Confirmation:
                    EnableTareButton = false;
                    break;
                default:
                    throw new ArgumentException($"Unhandled progress state {State}");
            }
        }

        private void BeginMeasuringWeightStation()
        {
            // A due time of 0 runs the first poll at once, then every 1000 ms after that.
            m_timer.Change(0, 1000);
        }

        private void StopMeasuringWeightStation()
        {
            // An infinite due time disables the timer, and the period is then ignored.
            m_timer.Change(System.Threading.Timeout.Infinite, 0);
        }

        /// <summary>
        /// The timer invokes this on a thread-pool thread, not the UI thread, and it ignores the
        /// state argument.
        /// </summary>
        private void CheckForNewWeight(object _)
        {
            WeightStationTareModel.UpdateWeights();

            // Only the bottle weights of the active layout are refreshed, as the model reads them:
            // layout 1 DI water and DMSO, layout 2 Cab1 and Cab2. Buffer and waste are common to both.
            switch (WeightStationTareModel.LayoutVersion)
            {
                case 1:
                    OnPropertyChanged(nameof(WeightDmso));
                    OnPropertyChanged(nameof(WeightDIWater));
                    break;
                case 2:
                    OnPropertyChanged(nameof(WeightCab1));
                    OnPropertyChanged(nameof(WeightCab2));
                    break;
                default:
                    // Any layout other than 1 or 2 throws here, on the timer thread.
                    throw new ArgumentException($"Unhandled Layout Version {WeightStationTareModel.LayoutVersion}");
            }

            OnPropertyChanged(nameof(WeightBuffer));
            OnPropertyChanged(nameof(WeightWaste));
            // All six in-range flags and AllInRange are raised on every tick, whatever the layout,
            // unlike the weights above.
            OnPropertyChanged(nameof(IsBufferWeightInRange));
            OnPropertyChanged(nameof(IsDIWaterWeightInRange));
            OnPropertyChanged(nameof(IsDmsoWeightInRange));
            OnPropertyChanged(nameof(IsWasteWeightInRange));
            OnPropertyChanged(nameof(IsCab1WeightInRange));
            OnPropertyChanged(nameof(IsCab2WeightInRange));
            OnPropertyChanged(nameof(AllInRange));
        }

        private void MoveToTestEditor()
        {
            // This always navigates to the Home editor type.
            GlobalCommands.GoToEditor(EditorType.Home);
        }
    }

    public partial class WeightStationTareEditor : EditorControl
    {
        public WeightStationTareEditor()
        {
            InitializeComponent();
        }
    }
}
