/*
 * Carries an optional XY direction and an optional Z direction. Each is nullable so a message can
 * name only one of them; both default to null and are fixed at construction.
 */
namespace Lego.Util
{
    using static RobotMovement;

    public class MoveRobotMessage
    {
        private XYDirection? xyDirection;
        private ZDirection? zDirection;

        /// <summary>
        /// Calling it with no arguments gives a message with both directions null.
        /// </summary>
        public MoveRobotMessage(XYDirection? xyDirection = null, ZDirection? zDirection = null)
        {
            XyDirection(xyDirection);
            SetZDirection(zDirection);
        }

        public XYDirection? XYDirection
        {
            get { return this.xyDirection; }
        }

        private void XyDirection(XYDirection? xyDirection)
        {
            this.xyDirection = xyDirection;
        }

        public ZDirection? ZDirection
        {
            get { return this.zDirection; }
        }

        private void SetZDirection(ZDirection? zdirection)
        {
            this.zDirection = zdirection;
        }
    }
}
