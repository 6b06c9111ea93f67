/*
 * Contract that builds a CodexTaskFullExperiment from an experiment description and task item,
 * with settable overview and focus channels.
 */
using Scanner.Data;

namespace Lego.Core
{
    public interface ITaskMaker
    {
        string OverviewChannel { get; set; }

        string FocusChannel { get; set; }

        CodexTaskFullExperiment CreateTasks(ExperimentDescription expDescription, TaskItem task);
    }
}
