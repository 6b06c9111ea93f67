/*
 * Shows live leak sensor status while the editor is visible. A thread-pool timer polls the
 * instrument's leak state once a second and maps it to a status message and a brush colour that
 * the view binds to. PrepareToShow resets the display and starts polling; PrepareToHide stops
 * polling before base hiding.
 */
using Prinera.Fluidics;
using static Prinera.Fluidics.Instrument;
using Mango.WPFWidgets;
using System.Threading;
using System.Windows.Media;

namespace Fluidics.Alignment
{
    public class LeakDetectionVM : PCAlignmentEditorViewModel
    {
        /// <summary>
        /// Built with only a callback, the timer stays stopped until PrepareToShow calls Change.
        /// </summary>
        readonly Timer pollLeakSensorStateTimer;
        public LeakDetectionVM(IModalDialogService modalDialogService, IConfigurableInstrument instr)
            : base(modalDialogService, "LEAK DETECTION")
        {
            Instrument = instr;
            pollLeakSensorStateTimer = new Timer(PollLeakSensorState);
        }
        public string LeakDetectionInstructions
        {
            get
            {
                return "Leak Detection Test:" + System.Environment.NewLine +
                    "1) Place a dry paper towel under the Waste Tube connectors on the rear of the instrument." + System.Environment.NewLine +
                    "2) Remove Waste Inlet Tube from Spray Tip/Wash Bar and place tube into a beaker." + System.Environment.NewLine +
                    "3) Fill tube from the Wash Bottle. 4) Watch waste connector for any leaking fluid.";
            }
        }

        IConfigurableInstrument instrument;
        IConfigurableInstrument Instrument
        { 
            get { return instrument; } 
            set {  instrument = value; } 
        }
        string leakStatusMessage;
        public string LeakStatusMessage
        {
            get
            {
                return leakStatusMessage;
            }

            set
            {
                this.SetProperty(ref leakStatusMessage, value);
            }
        }
        Brush leakSensorStatus;
        public Brush LeakSensorStatus
        {
            get
            {
                return leakSensorStatus;
            }

            set
            {
                this.SetProperty(ref leakSensorStatus, value);
            }
        }



        /// <summary>
        /// The editor never blocks opening or closing, whatever the sensor reports.
        /// </summary>
        public override bool AbleToClose => true;

        public override bool AbleToOpen => true;

        public override void PrepareToShow()
        {
            base.PrepareToShow();
            LeakSensorStatus = Brushes.Black;
            LeakStatusMessage = "Waiting for initial test";
            // A due time of 0 and a period of 1000 ms poll at once, then every second while shown.
            pollLeakSensorStateTimer.Change(0, 1000);
        }
        public override void PrepareToHide()
        {
            // An infinite due time stops further callbacks, so the sensor is not polled while
            // hidden.
            pollLeakSensorStateTimer.Change(Timeout.Infinite, 0);
            base.PrepareToHide();
        }
        /// <summary>
        /// Runs on a thread-pool thread; any leak state other than the three cases leaves the
        /// message and colour as they were.
        /// </summary>
        void PollLeakSensorState(object state)
        {
            switch (Instrument.LeakSensorState)
            {
                // Unknown shows the same text and colour as the reset in PrepareToShow.
                case LeakState.Unknown:
                    LeakStatusMessage = "Waiting for initial test";
                    LeakSensorStatus = Brushes.Black;
                    break;
                case LeakState.Leaking:
                    LeakStatusMessage = "A LEAK WAS DETECTED";
                    LeakSensorStatus = Brushes.Red;
                    break;
                case LeakState.Dry:
                    LeakStatusMessage = "Initial Leak Test Passed";
                    LeakSensorStatus = Brushes.Green;
                    break;
            }
        }
    }
}
