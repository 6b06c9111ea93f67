using Mango.Data;

namespace Lego.Core
{
    /// <summary>The two sample sides of the cycler.</summary>
    public enum PipetteSample
    {
        SAMPLE1,
        SAMPLE2
    }

    /// <summary>A scan task whose run time estimate is rescaled from a finished scan.</summary>
    public interface IScanTask : IInstrumentTask, IUpdateRunTimeEstimate
    {
    }

    /// <summary>
    /// Registers the final (blank) cycle's scan to the reference; nothing is subtracted and the
    /// result is not an input to a later cycle.
    /// </summary>
    public class RegisterFinalBlankCycleTask : RegisterPostProcessingTask
    {
        public RegisterFinalBlankCycleTask(string refPath, string imPath, string toPath,
            string registerBand, string execPath = null)
            : base(refPath, imPath, toPath, registerBand, 0, null, execPath)
        {
        }
    }
}
