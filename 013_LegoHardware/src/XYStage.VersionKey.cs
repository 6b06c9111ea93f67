namespace Lego.Hardware
{
    // The serialization key of the X and Y stages' own version, written ahead of the axis data
    // (which writes its own "Version").
    public partial class XYStage
    {
        protected const string Version = "XYStageVersion";
    }
}
