/*
 * Gives task-list validators a shared test for items that should be left unvalidated.
 */
namespace Scanner.Data
{
    public abstract class BaseValidator : ITaskListValidator
    {
        public abstract Conflicts.Conflict Validate(TaskItem taskItem);

        /// <summary>
        /// Returns true when the item's status is Failure, Warning, Success or Ignored, or when its
        /// task is IgnoreSlide.
        /// </summary>
        protected bool SkipValidation(TaskItem taskItem)
        {
            return taskItem.CompletionStatus == TaskItemBase.Completion.Failure
                   || taskItem.CompletionStatus == TaskItemBase.Completion.Warning
                   || taskItem.CompletionStatus == TaskItemBase.Completion.Success
                   || taskItem.CompletionStatus == TaskItemBase.Completion.Ignored
                   || taskItem.Task == TaskType.IgnoreSlide;
        }
    }
}
