/*
 * Adapts a BaseWizardModel for a WPF view: the two relay commands call the model's step moves, and
 * the read-only properties read straight from the model's current step. Model events are
 * subscribed only between PrepareToShow and PrepareToHide. While subscribed, each step change is
 * forwarded to this class's own events and then followed by a batch of property-changed
 * notifications so bindings re-read the new step. Because the properties keep no copy of the step,
 * those notifications are the only way the view learns of a move.
 */
using CommunityToolkit.Mvvm.Input;
using Mango.WPFWidgets;
using System;
using Lego.Widgets.Wizard;

namespace Lego.Widgets
{
    public class BaseWizardVM : BaseViewModel, IConditionalOpenClose
    {
        /// <summary>
        /// Button texts longer than MAX_LARGE_FONT_LENGTH characters get the small size and weight;
        /// shorter ones get the large.
        /// </summary>
        private const int LARGE_FONT_SIZE = 14;
        private const int SMALL_FONT_SIZE = 11;
        private const int MAX_LARGE_FONT_LENGTH = 21;
        private const string LARGE_FONT_WEIGHT = "Bold";
        private const string SMALL_FONT_WEIGHT = "Normal";

        public event Action StepChangeEvent;
        public event Action PreStepChangeEvent;

        private BaseWizardModel m_model;
        private bool m_allowNextButton = true;

        internal int TotalSteps
        {
            get { return m_model.TotalSteps; }
        }

        public RelayCommand NextStepCommand { get; set; }
        public RelayCommand PreviousStepCommand { get; set; }

        public bool ForwardProgress
        {
            get { return m_model.ForwardProgress; }
        }

        public bool AllowNextButton
        {
            get { return m_allowNextButton; }
            set
            {
                SetProperty(ref m_allowNextButton, value);
                // The command's CanExecute is AllowNextButton, so bound buttons must be told to
                // re-query it whenever the flag changes.
                NextStepCommand.NotifyCanExecuteChanged();
            }
        }

        public string InstructionsText
        {
            // Titles starting with "Restart" are shown as the start step. For example, a title
            // "Load" gives "Instructions (Load)", while "Restart Run" gives "Instructions
            // (Start)".
            get { return !CurrentStep.InstructionTitle.StartsWith("Restart") ? $"Instructions ({CurrentStep.InstructionTitle})" : "Instructions (Start)"; }
        }

        public Step CurrentStep
        {
            get { return m_model.CurrentStep; }
        }

        public bool AbleToClose
        {
            get { return true; }
        }

        public bool AbleToOpen
        {
            get { return true; }
        }

        public bool HasPreviousStep
        {
            get { return (CurrentStep.PreviousStep != null); }
        }

        public bool HasNextStep
        {
            get { return (CurrentStep.NextStep != null); }
        }

        public string PreviousButtonText
        {
            get { return CurrentStep.PreviousButtonText; }
        }

        public string NextButtonText
        {
            get { return CurrentStep.NextButtonText; }
        }

        public string Instructions
        {
            get { return CurrentStep.Instruction; }
        }

        public Enum Status
        {
            get { return CurrentStep.Status; }
        }

        public int NextButtonFontSize { get; private set; } = LARGE_FONT_SIZE;

        public string NextButtonFontWeight { get; private set; } = LARGE_FONT_WEIGHT;

        public int PreviousButtonFontSize { get; private set; } = LARGE_FONT_SIZE;

        public string PreviousButtonFontWeight { get; private set; } = LARGE_FONT_WEIGHT;

        public BaseWizardVM(BaseWizardModel model)
        {
            // The lambdas read m_model only when they run, so creating the commands before m_model
            // is assigned is harmless.
            NextStepCommand = new RelayCommand(() => m_model.OnNextStep(), () => AllowNextButton);
            PreviousStepCommand = new RelayCommand(() => m_model.OnPreviousStep());

            m_model = model;
        }

        public void PrepareToShow()
        {
            AllowNextButton = true;
            // Clears a veto left over from an earlier showing, so it cannot block the first move
            // after this one.
            m_model.CancelStepSwitch = false;

            m_model.StepChangeEvent += OnStepChangedEvent;
            m_model.PreStepChangeEvent += OnPreStepChangedEvent;

            // Called directly so the view picks up the current step and fonts even though no step
            // change has happened yet.
            OnStepChangedEvent();
        }

        /// <summary>
        /// Must pair with PrepareToShow. Each PrepareToShow without a matching call here adds
        /// another subscription, and each step change is then handled once per subscription.
        /// </summary>
        public void PrepareToHide()
        {
            m_model.StepChangeEvent -= OnStepChangedEvent;
            m_model.PreStepChangeEvent -= OnPreStepChangedEvent;
        }

        /// <summary>
        /// Meant for PreStepChangeEvent handlers: the model checks this flag right after raising
        /// that event, so setting it there keeps the current step.
        /// </summary>
        public void CancelStepSwitch()
        {
            m_model.CancelStepSwitch = true;
        }

        /// <summary>
        /// Runs while the model still holds the old step, so this refresh shows the step being
        /// left.
        /// </summary>
        private void OnPreStepChangedEvent()
        {
            PreStepChangeEvent?.Invoke();
            RefreshUI();
        }

        private void OnStepChangedEvent()
        {
            StepChangeEvent?.Invoke();
            // Must come before RefreshUI. The font properties have private setters that raise no
            // notification, so only RefreshUI tells the view of their new values.
            AdjustFonts();
            RefreshUI();
        }

        private void AdjustFonts()
        {
            // A null text leaves that button's font as it was. For example, a 25-character text
            // gets size 11 and weight Normal, while a 21-character text keeps 14 and Bold.
            if(NextButtonText != null)
            {
                bool shouldAdjustFonts = NextButtonText.Length > MAX_LARGE_FONT_LENGTH;
                NextButtonFontSize = shouldAdjustFonts ? SMALL_FONT_SIZE : LARGE_FONT_SIZE;
                NextButtonFontWeight = shouldAdjustFonts ? SMALL_FONT_WEIGHT : LARGE_FONT_WEIGHT;
            }

            if(PreviousButtonText != null)
            {
                bool shouldAdjustFonts = PreviousButtonText.Length > MAX_LARGE_FONT_LENGTH;
                PreviousButtonFontSize = shouldAdjustFonts ? SMALL_FONT_SIZE : LARGE_FONT_SIZE;
                PreviousButtonFontWeight = shouldAdjustFonts ? SMALL_FONT_WEIGHT : LARGE_FONT_WEIGHT;
            }
        }

        private void RefreshUI()
        {
            OnPropertyChanged("HasPreviousStep");
            OnPropertyChanged("HasNextStep");
            OnPropertyChanged("PreviousButtonText");
            OnPropertyChanged("NextButtonText");
            OnPropertyChanged("Instructions");
            OnPropertyChanged("InstructionsText");
            OnPropertyChanged("Status");
            OnPropertyChanged("NextButtonFontWeight");
            OnPropertyChanged("NextButtonFontSize");
            OnPropertyChanged("PreviousButtonFontSize");
            OnPropertyChanged("PreviousButtonFontWeight");
        }
    }
}
