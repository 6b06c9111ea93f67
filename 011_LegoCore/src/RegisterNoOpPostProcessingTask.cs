/*
 * Stands in for image registration: it passes a null executable path, adds no arguments and
 * estimates zero run time.
 */
namespace Lego.Core
{
    public class RegisterNoOpPostProcessingTask : PostProcessingTaskBase
    {
        public RegisterNoOpPostProcessingTask()
            : base(null, "Registering Images", "NOP; no image registration will occur.",
            "NOP;  no acquisition images to be registered")
        {
            UpdateEstimatedRunTime(0);
        }
    }
}
