/*
 * Validates one TaskItem and returns the result as a Conflict.
 */
namespace Scanner.Data
{
    public interface ITaskListValidator
    {
        Scanner.Data.Conflicts.Conflict Validate(TaskItem taskItem);
    }
}
