namespace Dralaren.Acquisition
{
    /// <summary>
    /// Stages of one filter exercise, in order: begun, underway, complete; then the wait for the
    /// filter to power up on connect (InitBeginWaiting) and its end (Idle).
    /// </summary>
    public enum TunableFilterEventType
    {
        tfet_ExerciseBegun,
        tfet_ExerciseUnderway,
        tfet_ExerciseComplete,
        InitBeginWaiting,
        Idle
    }
}
