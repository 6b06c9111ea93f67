/*
 * View model for jogging the XY stage with direction buttons or sliders, inside an optional motion
 * rectangle. Commands and slider drags compute a target point and pass it to
 * MoveToXYWithConstraint, which drops points outside limits received through XYStageLimitsMessage
 * before asking the scanner to move. Displayed positions come back through the scanner's stage
 * position event, which PrepareToShow subscribes and PrepareToHide removes, so the two calls must
 * be paired. The region bounds read the message limits when present and otherwise the scanner's
 * stage info.
 */
using System;
using System.Drawing;
using System.Windows.Input;
using FenteRia;
using Lego.Acquisition;
using Lego.Data;
using Lego.Util;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Mango.WPFWidgets;

namespace Lego.Widgets
{
    public class XYStageVM : BaseViewModel, IConditionalOpenClose
    {
        /// <summary>
        /// AbleToOpen checks this for null, but the other members dereference it without checks.
        /// </summary>
        ILegoSlideScanner m_scanner;

        public XYStageVM(ILegoSlideScanner scanner, int smallStepSize = 1, int largeStepSize = 50)
        {
            m_scanner = scanner;
            XYStepSize = smallStepSize;
            LargeXYStepSize = largeStepSize;
            XYMoveCommand = new RelayCommand<XYMoveDirection>((o) =>
            {
                OnXYStageMove(o);
            });
            XSliderMoveCommand = new RelayCommand<double>((moveToLoc) =>
            {
                OnXSliderDragged(moveToLoc);
            });
            YSliderMoveCommand = new RelayCommand<double>((moveToLoc) =>
            {
                OnYSliderDragged(moveToLoc);
            });
            // The handler only stores the new limits and does not raise the region bound
            // properties, so bound views see them on the next position change.
            WeakReferenceMessenger.Default.Register<XYStageLimitsMessage>(this, OnSetLimits);
        }

        private void OnSetLimits(object recipient, XYStageLimitsMessage message)
        {
            // An empty rectangle clears the limits, after which moves are unconstrained and the
            // region bounds fall back to the scanner's stage info.
            if(message.Limit == RectangleD.Empty)
            {
                m_motionLimits = null;
            }
            else
            {
                m_motionLimits = message.Limit;
            }
        }

        public bool AbleToClose => true;

        public bool AbleToOpen => m_scanner != null;

        #region Properties

        public enum XYMoveDirection { Up, Down, Left, Right };
        /// <summary>
        /// Null means no constraint; it is set only by OnSetLimits.
        /// </summary>
        private RectangleD? m_motionLimits = null;

        public string XText => $"X={XCurrentPosition:0}";
        public string YText => $"Y={YCurrentPosition:0}";

        public double XYStepSize { get; set; }
        public double LargeXYStepSize { get; set; }
        /// <summary>
        /// Bottom serves as the Y maximum, which matches Down adding a positive Y step.
        /// </summary>
        public int XRegionMax => m_motionLimits?.ToRectangle.Right ?? m_scanner.StageInfo.RegionMotionLimits.Right;
        public int XRegionMin => m_motionLimits?.ToRectangle.Left ?? m_scanner.StageInfo.RegionMotionLimits.Left;
        public int YRegionMax => m_motionLimits?.ToRectangle.Bottom ?? m_scanner.StageInfo.RegionMotionLimits.Bottom;
        public int YRegionMin => m_motionLimits?.ToRectangle.Top ?? m_scanner.StageInfo.RegionMotionLimits.Top;
        #endregion //Properties

        #region Public functions

        //Associated with x, y and z sliders.  A hack because they don't respond to move commands.  They lack mechanical precision anyway.
        public event Action XYChangedEvent;

        private double m_xPos;
        public double XCurrentPosition
        {
            get { return m_xPos; }

            set
            {
                // The text, region bounds and XYChangedEvent are raised on every set, even when
                // SetProperty finds the value unchanged.
                SetProperty(ref m_xPos, value);
                OnPropertyChanged("XText");
                UpdateRegionLimits();
                XYChangedEvent?.Invoke();
            }
        }

        private double m_yPos;
        public double YCurrentPosition
        {
            get { return m_yPos; }
            set
            {
                SetProperty(ref m_yPos, value);
                OnPropertyChanged("YText");
                UpdateRegionLimits();
                XYChangedEvent?.Invoke();
            }
        }

        public string Tooltip => "Hold Shift to enlarge step size.";
        //End of stuff associated with the sliders

        public ICommand XYMoveCommand { get; set; }
        public ICommand XSliderMoveCommand { get; set; }
        public ICommand YSliderMoveCommand { get; set; }

        public void PrepareToShow()
        {
            // Seeds the displayed position from the stage before subscribing, so the view is
            // correct before the first event arrives.
            OnStagePositionChangedEvent(m_scanner.StageInfo.CurrentPosition);
            m_scanner.StagePositionChangedEvent += OnStagePositionChangedEvent;
        }

        public void PrepareToHide()
        {
            m_scanner.StagePositionChangedEvent -= OnStagePositionChangedEvent;
        }

        public void ConfigureStepSize(int stepSize, int largeStepSize)
        {
            XYStepSize = stepSize;
            LargeXYStepSize = largeStepSize;

        }
        #endregion //Public functions

        #region Private functions
        private void OnXYStageMove(XYMoveDirection moveDirection)
        {
            SizeD movementDelta = GetMovementDelta(moveDirection);
            // The step is added to the scanner's current position, not the displayed one; e.g. at
            // (100, 200) with a step of 1, Right targets (101, 200).
            PointD posWithMovementDelta = m_scanner.StageInfo.CurrentPosition.XY + movementDelta;
            MoveToXYWithConstraint(posWithMovementDelta);
        }

        private SizeD GetMovementDelta(XYMoveDirection direction)
        {
            SizeD delta = new SizeD();

            switch (direction)
            {
                case XYMoveDirection.Down:
                    // Down increases Y and Up decreases it.
                    delta = new SizeD(0, GetXYStep());
                    break;
                case XYMoveDirection.Up:
                    delta = new SizeD(0, -GetXYStep());
                    break;
                case XYMoveDirection.Left:
                    delta = new SizeD(-GetXYStep(), 0);
                    break;
                case XYMoveDirection.Right:
                    delta = new SizeD(GetXYStep(), 0);
                    break;
            }
            
            return delta;
        }

        private double GetXYStep()
        {
            // Shift or Ctrl on either side selects the large step, 50 instead of 1 with the
            // constructor defaults.
            return (Keyboard.IsKeyDown(Key.LeftShift) ||
                Keyboard.IsKeyDown(Key.RightShift) || 
                Keyboard.IsKeyDown(Key.LeftCtrl) ||
                Keyboard.IsKeyDown(Key.RightCtrl)) ? LargeXYStepSize : XYStepSize;
        }
        private void MoveToXYWithConstraint(PointD XY)
        {
            try
            {
                //Allow null motion limits for Pheno, which can use whole slide
                if (m_motionLimits != null)
                {
                    // e.g. with limits from (0,0) of size 1000 by 1000, a target of (1200, 500)
                    // fails Contains and the move is dropped without notice.
                    if (!((RectangleD)m_motionLimits).Contains(XY))
                    {
                        // Caught just below, so an out-of-range target does nothing; the same
                        // catch also absorbs an ArgumentOutOfRangeException raised by MoveToXY.
                        throw new ArgumentOutOfRangeException($"Point {XY.ToPoint} lies outside the permissible motion range of {((RectangleD)m_motionLimits).ToRectangle}.");
                    }
                }
                m_scanner.MoveToXY(XY);
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }

        private void OnStagePositionChangedEvent(FenteRia.PointD_3D newPos)
        {
            XCurrentPosition = newPos.X;
            YCurrentPosition = newPos.Y;
        }

        private void OnXSliderDragged(double newLoc)
        {
            // A drag changes one axis and keeps the other at the last displayed position, which is
            // only as current as the last stage position event.
            MoveToXYWithConstraint(new PointD(newLoc, YCurrentPosition));
        }
        private void OnYSliderDragged(double newLoc)
        {
            MoveToXYWithConstraint(new PointD(XCurrentPosition, newLoc));
        }

        /// <summary>
        /// Called on every position change, which is when bound views pick up changed motion
        /// limits.
        /// </summary>
        private void UpdateRegionLimits()
        {
            OnPropertyChanged("XRegionMax");
            OnPropertyChanged("XRegionMin");
            OnPropertyChanged("YRegionMax");
            OnPropertyChanged("YRegionMin");
        }
        #endregion  //Private functions
    }
}
