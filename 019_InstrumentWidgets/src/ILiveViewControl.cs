/*
 * Extends the image stream view with a flag for showing snapshot frames and one call that sets
 * view type and imaging mode together; a provider exposes one such view.
 */
using Mango.Data;

namespace InstrumentWidgets
{
    public interface ILiveViewControl : IImageStreamView
    {
        bool DisplaySnapshotFrames { get; set; }

        void SetViewTypeAndMode(LiveViewTypes viewType, EImagingMode mode);
    }

    /// <summary>
    /// The kinds of live view that SetViewTypeAndMode can switch an ILiveViewControl to.
    /// </summary>
    public enum LiveViewTypes
    {
        ELiveRgb,
        ELiveMono,
        ELiveMonoSetup, 
        ELiveUncompensatedMono
    }

    public interface ILiveViewControlProvider
    {
        ILiveViewControl LiveViewControl { get; }
    }
}
