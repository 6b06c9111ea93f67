namespace Scanner.Data;


/// <summary>
/// Extension methods for assisting with task completion.
/// </summary>
public static class TaskItemExtensions
{
    /// <summary>
    /// Determines whether a given task requires whole-slide scanning.
    /// </summary>
    /// <param name="t">The TaskType value.</param>
    /// <returns>True if the task requires whole-slide scanning.</returns>
    public static bool NeedsWholeSlideScan(this TaskType t)
    {
        // Only scan tasks qualify; acquiring regions on an existing scan needs no new whole-slide
        // pass.
        return t switch
               {
                   TaskType.ScanChooseMsiRegionsAndAcquire or
                   TaskType.ScanChooseMsiRegionsAndHold or
                   TaskType.ScanOnly
                       => true,
                   _
                       => false
               };
    }

    /// <summary>
    /// Determines whether a given task requires chosen multi-scan regions.
    /// </summary>
    /// <param name="t">The TaskType value.</param>
    /// <returns>True if the task requires chosen multi-scan regions</returns>
    public static bool NeedsMsiRegionsChosen(this TaskType t)
    {
        // Holding and acquiring both require regions to be chosen on the fresh scan; acquire-only
        // reuses regions chosen earlier.
        return t switch
               {
                   TaskType.ScanChooseMsiRegionsAndAcquire or
                   TaskType.ScanChooseMsiRegionsAndHold
                       => true,
                   _
                       => false
               };
    }

    /// <summary>
    /// Determines whether a given task requires acquired multi-scan regions.
    /// </summary>
    /// <param name="t">The TaskType value.</param>
    /// <returns>True if the task requires acquired multi-scan regions.</returns>
    public static bool NeedsMsiRegionsAcquired(this TaskType t)
    {
        // The hold variant is excluded, since its regions wait for a later acquire-only task.
        return t switch
               {
                   TaskType.ScanChooseMsiRegionsAndAcquire or
                   TaskType.AcquireMsiRegionsOnly
                       => true,
                   _
                       => false
               };
    }
}
