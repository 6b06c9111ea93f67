/*
 * Nests direction enums in a class: four in-plane directions, two along Z.
 */
namespace Lego.Util
{
    public class RobotMovement
    {
        public enum XYDirection
        {
            Up,
            Down,
            Left,
            Right,
        }

        public enum ZDirection
        {
            Up,
            Down,
        }
    }
}
