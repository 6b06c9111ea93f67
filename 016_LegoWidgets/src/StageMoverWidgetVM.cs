/*
 * Combines an XY and a Z stage view model into one widget and shows how far the stage has moved
 * from a chosen origin. While the widget is shown, the children's change events recompute XYDelta
 * and ZDelta as the current position minus the origin. Setting either delta also raises a change
 * for its formatted text. PrepareToShow makes the current position the origin, so the deltas start
 * from zero.
 */
using FenteRia;
using Lego.Acquisition;
using Mango.WPFWidgets;

namespace Lego.Widgets
{
    public class StageMoverWidgetVM : BaseViewModel, IConditionalOpenClose
    {
        private bool m_zVisibility = true;
        private PointD m_xyOrigin;
        private double m_zOrigin;
        private PointD m_xyDelta;
        private double m_zDelta;
        private XYStageVM m_xyStageVM;
        private ZStageVM m_zStageVM;
        private bool m_showDeltas;

        public bool ZVisibility
        {
            get { return m_zVisibility; }
            set { SetProperty(ref m_zVisibility, value); }
        }

        public bool AbleToClose
        {
            get { return true; }
        }

        public bool AbleToOpen
        {
            get { return true; }
        }

        public string XYDeltaText
        {
            // Built afresh on every read, so the XYDelta setter must raise a change for this name
            // as well.
            get { return $"XYDelta: {XYDelta:0}"; }
        }

        public string ZDeltaText
        {
            get { return $"ZDelta: {ZDelta:0}"; }
        }

        public PointD XYOrigin
        {
            get { return m_xyOrigin; }
            set { SetProperty(ref m_xyOrigin, value); }
        }

        public double ZOrigin
        {
            get { return m_zOrigin; }
            set { SetProperty(ref m_zOrigin, value); }
        }

        public PointD XYDelta
        {
            get { return m_xyDelta; }
            set
            {
                SetProperty(ref m_xyDelta, value);
                OnPropertyChanged("XYDeltaText");
            }
        }

        public double ZDelta
        {
            get { return m_zDelta; }
            set
            {
                SetProperty(ref m_zDelta, value);
                OnPropertyChanged("ZDeltaText");
            }
        }

        public XYStageVM XYStageVM
        {
            get { return m_xyStageVM; }
            set { SetProperty(ref m_xyStageVM, value); }
        }

        public ZStageVM ZStageVM
        {
            get { return m_zStageVM; }
            set { SetProperty(ref m_zStageVM, value); }
        }

        public bool ShowDeltas
        {
            get { return m_showDeltas; }
            set { SetProperty(ref m_showDeltas, value); }
        }

        public StageMoverWidgetVM(ILegoSlideScanner scanner, AutoFocusVM autofocusVm = null)
        {
            XYStageVM = new XYStageVM(scanner, 1, 50);
            ZStageVM = new ZStageVM(scanner, autofocusVm, 1, 25);
        }

        public void PrepareToShow()
        {
            XYStageVM.PrepareToShow();
            // Subscribes after the child is prepared. PrepareToHide undoes this in reverse order,
            // removing the handlers before the children are hidden.
            XYStageVM.XYChangedEvent += OnXYDeltaChanged;

            ZStageVM.PrepareToShow();
            ZStageVM.ZChangedEvent += OnZDeltaChanged;

            // Sets the origin to where the stage is now, so both deltas read zero until the stage
            // moves.
            ResetOriginAtCurrentPosition();
        }

        public void PrepareToHide()
        {
            XYStageVM.XYChangedEvent -= OnXYDeltaChanged;
            ZStageVM.ZChangedEvent -= OnZDeltaChanged;

            XYStageVM.PrepareToHide();
            ZStageVM.PrepareToHide();
        }

        public void ResetOriginAtCurrentPosition()
        {
            XYOrigin = new PointD(XYStageVM.XCurrentPosition, XYStageVM.YCurrentPosition);
            ZOrigin = ZStageVM.ZPosition;
            // Recomputes both deltas against the new origin, so the shown values drop to zero at
            // once.
            XYZDeltaChanged();
        }

        private void XYZDeltaChanged()
        {
            OnXYDeltaChanged();
            OnZDeltaChanged();
        }

        private void OnXYDeltaChanged()
        {
            // Reads the XY child's current X and Y on each event, so the delta is always measured
            // from the origin and never accumulates between events.
            XYDelta = (new PointD(XYStageVM.XCurrentPosition, XYStageVM.YCurrentPosition) - XYOrigin).ToPointD;
        }

        private void OnZDeltaChanged()
        {
            // For example, an origin of 10 and a position of 12.4 give a ZDelta of about 2.4,
            // shown as "ZDelta: 2".
            ZDelta = ZStageVM.ZPosition - ZOrigin;
        }
    }
}
