/*
 * Jogs the fluidics robot's XY and Z motors and writes taught deck positions to one instrument,
 * which it shares with both motor view models. Showing prepares both motor views and subscribes to
 * MoveRobotMessage broadcasts; hiding reverses this. Broadcast jog requests are then handled only
 * while the widget is both subscribed and marked shown. After each direct move, both location
 * texts are refreshed from their motor view models.
 */
using Prinera.Fluidics;

using FenteRia;

using Lego.Util;
using Lego.Widgets;

using CommunityToolkit.Mvvm.Messaging;

using Mango.WPFWidgets;

using System.Drawing;


namespace Fluidics.Alignment
{
    public class FluidicsMotorWidgetVM : BaseViewModel, IConditionalOpenClose
    {
        XYMotorVM m_xyMotorVM;
        ZMotorVM m_zMotorVM;
        bool m_shown;
        IConfigurableInstrument m_instrument;

        public FluidicsMotorWidgetVM(IConfigurableInstrument configurableInstrument)
        {
            m_instrument = configurableInstrument;
            XYMotorVM = new XYMotorVM(configurableInstrument);
            ZMotorVM = new ZMotorVM(configurableInstrument);
        }

        #region Public Properties

        public XYMotorVM XYMotorVM
        {
            get => m_xyMotorVM;
            set => SetProperty(ref m_xyMotorVM, value);
        }

        public ZMotorVM ZMotorVM
        {
            get => m_zMotorVM;
            set => SetProperty(ref m_zMotorVM, value);
        }

        #endregion

        #region IConditionalOpenClose
        public bool AbleToClose => true;
        public bool AbleToOpen => true;
        public bool IsShown { get => m_shown; set => m_shown = value; }
        #endregion

        #region IPrepareForShutdown
        public void PrepareToHide()
        {
            XYMotorVM.PrepareToHide();
            ZMotorVM.PrepareToHide();

            WeakReferenceMessenger.Default.Unregister<MoveRobotMessage>(this);
        }

        public void PrepareToShow()
        {
            XYMotorVM.PrepareToShow();
            ZMotorVM.PrepareToShow();

            // WeakReferenceMessenger throws if this recipient is already registered for this
            // message type, so each PrepareToShow needs a PrepareToHide before the next one.
            WeakReferenceMessenger.Default.Register<MoveRobotMessage>(this, MoveRobot);
        }

        #endregion

        #region Private Methods

        private void MoveRobot(object recipient, MoveRobotMessage message)
        {
            // IsShown is set by callers, not by show or hide, so a message that arrives while
            // subscribed but not shown is dropped.
            if (IsShown == false)
                return;

            // A message may carry an XY direction, a Z direction, both or neither; each one
            // present runs its own command, XY first.
            if (message.XYDirection.HasValue)
            {
                XYMotorVM.XYMoveCommand.Execute(message.XYDirection);
            }
            if (message.ZDirection.HasValue)
            {
                ZMotorVM.ZMoveCommand.Execute(message.ZDirection);
            }
        }
        #endregion

        #region Public Methods

        public void MoveTo(DeckLocation deckLocation, int height)
        {
            // Only the instrument moves here, so the two texts are refreshed afterwards to show
            // the new position.
            m_instrument.MoveToZ(deckLocation, height);

            XYMotorVM.UpdateXYLocationText();
            ZMotorVM.UpdateZLocationText();
        }

        public void MoveToHome()
        {
            m_instrument.MoveToHome();

            XYMotorVM.UpdateXYLocationText();
            ZMotorVM.UpdateZLocationText();
        }

        public void RehomeRobot()
        {
            m_instrument.ReHomeRobot();

            XYMotorVM.UpdateXYLocationText();
            ZMotorVM.UpdateZLocationText();
        }

        public int GetHeight(DeckLocation location)
        {
            return (m_instrument.GetHeight(location));
        } 

        public void SetWellLocation(Well well, PointD_3D location)
        {
            // The Z coordinate is cut to an int by the cast, so 1234.9 is stored as 1234.
            m_instrument.SetXYLocation(well, location.XY.ToPoint);
            m_instrument.SetHeight(well, (int)location.Z);
        }
        public void SetWastePortLocation(WastePort wastePort, PointD_3D location)
        {
            m_instrument.SetXYLocation(wastePort, location.XY.ToPoint);
            m_instrument.SetHeight(wastePort, (int)location.Z);
        }
        public void SetReservoirLocations(QuadReservoir quadReservoir, int column, PointD_3D center)
        {
            // Rows 0 to 2 of the given column are fetched; row 1 is the center well.
            var well1 = quadReservoir.GetWell(0, column);
            var well2 = quadReservoir.GetWell(1, column);
            var well3 = quadReservoir.GetWell(2, column);

            m_instrument.SetXYLocation(well2, center.XY.ToPoint);
            // The row 0 and row 2 wells sit 23000 either side of the center in X, with the same Y.
            // For example, a center X of 100000 gives 123000 and 77000. Only the center well gets
            // a height.
            m_instrument.SetXYLocation(well1, new Point((int)center.X + 23000, (int)center.Y));
            m_instrument.SetXYLocation(well3, new Point((int)center.X - 23000, (int)center.Y));
            m_instrument.SetHeight(well2, (int)center.Z);
        }
        #endregion
    }
}
