/*
 * View model for focusing the Z stage with step buttons or a slider, inside a window around a
 * midpoint that depends on the current objective. Moves compute a target and reach the scanner
 * only when it lies within ZMinimum and ZMaximum. UpdateZLimits derives these limits from
 * MotionRangeMidpoint, the objective's configured range and, for objectives other than 4x, an
 * offset. It runs when the midpoint is set, in PrepareToShow and when the scanner reports an
 * objective change. PrepareToShow subscribes to the position and scope events and PrepareToHide
 * removes them.
 */
using System;
using System.Windows.Input;
using FenteRia;
using Lego.Acquisition;
using Lego.Data;
using CommunityToolkit.Mvvm.Input;
using Mango.WPFWidgets;
using Dralaren.Acquisition;

namespace Lego.Widgets
{
    public class ZStageVM : BaseViewModel, IConditionalOpenClose
    {

        public enum ZDirection { Up, Down };

        ILegoSlideScanner m_scanner;

        public bool AbleToClose => true;

        public bool AbleToOpen => m_scanner != null;

        #region Properties
        /// <summary>
        /// Backs MotionRangeMidpoint; setting it recomputes the Z limits at once, so the scanner
        /// must already be set and non-null.
        /// </summary>
        private double m_motionRangeEndpoint;
        public double MotionRangeMidpoint {
            get { return m_motionRangeEndpoint; }
            set
            {
                m_motionRangeEndpoint = value;
                UpdateZLimits();
            }
        }

        public string ZText => $"Z = {ZPosition:0}";

        private AutoFocusVM m_autoFocusVM;
        public AutoFocusVM AutoFocusVM {
            get { return m_autoFocusVM; }
            set { SetProperty(ref m_autoFocusVM, value); }
        }

        #endregion //Properties

        public event Action ZChangedEvent;

        private double m_zPos;
        public double ZPosition
        {
            get { return m_zPos; }

            set
            {
                SetProperty(ref m_zPos, value);
                OnPropertyChanged("ZText");
                // Raised on every set, even when the value is unchanged.
                ZChangedEvent?.Invoke();
            }
        }

        /// <summary>
        /// These defaults of -100 to 100 apply until UpdateZLimits first runs with a current
        /// objective.
        /// </summary>
        private double m_zMinimum = -100;
        public double ZMinimum
        {
            get { return m_zMinimum; }

            set
            {
                SetProperty(ref m_zMinimum, value);
                OnPropertyChanged("ZMinimum");
            }
        }

        private double m_zMaximum = 100;
        public double ZMaximum
        {
            get { return m_zMaximum; }

            set
            {
                SetProperty(ref m_zMaximum, value);
                OnPropertyChanged("ZMaximum");
            }
        }
        public ICommand ZMoveCommand { get; set; }
        public ICommand ZSliderMoveCommand { get; set; }

        #region PublicFunctions
        public ZStageVM(ILegoSlideScanner scanner, AutoFocusVM autoFocusVM = null, int smallStepSize = 1, int largeStepSize = 25)
        {
            m_scanner = scanner;
            AutoFocusVM = autoFocusVM;

            SmallFocusStepSize = smallStepSize;
            LargeFocusStepSize = largeStepSize;

            ZMoveCommand = new RelayCommand<ZDirection>((zDirection) =>
            {
                OnZMove(zDirection);
            });
            ZSliderMoveCommand = new RelayCommand<double>((moveToLoc) =>
            {
                OnZSliderDragged(moveToLoc);
            });
           
        }

        public double SmallFocusStepSize { get; set; }
        public double LargeFocusStepSize { get; set; }
        public string Tooltip => "Hold Shift to enlarge step size.";

        public void ConfigureStepSize(int stepSize, int largeStepSize)
        {
            SmallFocusStepSize = stepSize;
            LargeFocusStepSize = largeStepSize;

        }
        #endregion //Public functions

        #region Private functions
        private void MoveToZWithConstraint(double z)
        {
            try
            {
               // Targets outside the limits are ignored without notice; the catch also absorbs an
               // ArgumentOutOfRangeException raised by the scanner move.
               if(z >= ZMinimum && z <= ZMaximum)
               {
                   m_scanner.MoveToZ(z);
               }

            }
            catch (ArgumentOutOfRangeException)
            {

            }
        }

        private void UpdateZLimits()
        {
            // With no current objective, the previous limits stay in force.
            if (m_scanner.ScopeInfo.CurrentObjective != null)
            {
                double hpMinusLpOffset = 0;
                int zRange = 0;

                string currObjective = m_scanner.ScopeInfo.CurrentObjective.Name;
                switch (currObjective)
                {
                    // 4x adds no offset, so its window is centred on the midpoint itself.
                    case "4x":
                        zRange = ConfigHelper.ZRange4x;
                        break;
                    case "WideFOV":
                        zRange = ConfigHelper.ZRangeWFOV;
                        hpMinusLpOffset = HpMinusLpOffset.Get(currObjective).Z;
                        break;
                    case "10x":
                        zRange = ConfigHelper.ZRange10x;
                        hpMinusLpOffset = HpMinusLpOffset.Get(currObjective).Z;
                        break;
                    case "20x":
                        zRange = ConfigHelper.ZRange20x;
                        hpMinusLpOffset = HpMinusLpOffset.Get(currObjective).Z;
                        break;
                    case "20xLWD":
                        zRange = ConfigHelper.ZRange20xLWD;
                        hpMinusLpOffset = HpMinusLpOffset.Get(currObjective).Z;
                        break;
                    default:
                        // Nothing here catches this, so it propagates out of PrepareToShow, the
                        // midpoint setter or the scope event handler.
                        throw new Exception($"Objective {currObjective} not formatted for ZRange)");
                }

                // e.g. midpoint 500, offset 20 and range 50 give limits 470 to 570.
                ZMinimum = (MotionRangeMidpoint + hpMinusLpOffset) - zRange;
                ZMaximum = (MotionRangeMidpoint + hpMinusLpOffset) + zRange;
            }
        }

        public void PrepareToShow()
        {
            // The position and limits are set before subscribing, so the slider has valid bounds
            // before the first event.
            OnStagePositionChangedEvent(m_scanner.StageInfo.CurrentPosition);
            UpdateZLimits();
            m_scanner.StagePositionChangedEvent += OnStagePositionChangedEvent;
            m_scanner.ScannerChangedScopeEvent += OnScannerChangedScopeEvent;
        }

        public void PrepareToHide()
        {
            m_scanner.StagePositionChangedEvent -= OnStagePositionChangedEvent;
            m_scanner.ScannerChangedScopeEvent -= OnScannerChangedScopeEvent;
        }

        private void OnStagePositionChangedEvent(FenteRia.PointD_3D newPos)
        {
            ZPosition = newPos.Z;
        }

        private void OnScannerChangedScopeEvent(ScopeNotification notification)
        {
            // Other scope notifications leave the limits unchanged.
            if(notification.Type == ScopeNotification.NotificationType.ObjectiveChanged)
            {
                UpdateZLimits();
            }
        }

        private void OnZMove(ZDirection direction)
        {

            // Steps from the displayed ZPosition; e.g. at 300 with Shift held and default sizes,
            // Up targets 325.
            double zCoord = (direction == ZDirection.Up) ? ZPosition + GetFocusStep() : ZPosition - GetFocusStep();
            MoveToZWithConstraint(zCoord);
        }

        private void OnZSliderDragged(double newLoc)
        {
            MoveToZWithConstraint(newLoc);
        }

        private double GetFocusStep()
        {
            // Shift or Ctrl on either side selects the large step, 25 instead of 1 with the
            // constructor defaults.
            return (Keyboard.IsKeyDown(Key.LeftShift) ||
                Keyboard.IsKeyDown(Key.RightShift) || 
                Keyboard.IsKeyDown(Key.LeftCtrl) ||
                Keyboard.IsKeyDown(Key.RightCtrl)) ? LargeFocusStepSize : SmallFocusStepSize;
        }
        #endregion  //Private functions
    }
}
