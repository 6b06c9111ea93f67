namespace Lego.Util
{
    /// <summary>
    /// Tells the robot position displays that the robot has moved, so they read its position again.
    /// </summary>
    public class RobotLocationUpdatedMessage
    {
    }
}
