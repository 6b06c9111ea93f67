namespace Dralaren.Acquisition
{
    /// <summary>
    /// Stages of one filter exercise, in order: begun, underway, complete.
    /// </summary>
    public enum TunableFilterEventType
    {
        tfet_ExerciseBegun,
        tfet_ExerciseUnderway,
        tfet_ExerciseComplete
    }
}
