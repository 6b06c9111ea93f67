namespace Dralaren.Acquisition
{
    /// <summary>
    /// Moves the slide arm by hand when it is not attached to the stage.
    /// </summary>
    public interface IManualArmMechanism
    {
        /// <summary>
        /// Retracts the arm so that the specimen slide can be manually placed when the arm is not attached to the stage.
        /// </summary>
        void RetractArm();

        /// <summary>
        /// Move the stage arm relative to its current position.
        /// </summary>
        /// <param name="axis">Direction to move the arm in; valid for 0..2.</param>
        /// <param name="microns">How many microns to and in which direction to move the stage.</param>
        void MoveArmRelative(int axis, double microns);
    }
}
