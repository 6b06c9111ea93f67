using Mango.Data;
using Scanner.Data;

namespace Scanner.Hardware
{
    /// <summary>
    /// This is the entry point for imaging pipeline processes which use
    /// live view images.
    /// </summary>
    /// <typeparam name="T">Specifies the projection type</typeparam>
    public interface ILiveViewTaker<T>
    {
        InstrumentConfiguration InstrumentConfiguration { get; }

        void SetupForAcquisition();

        /// <summary>
        /// Acquires at the current stage position only; this call does not move the stage.
        /// </summary>
        T AcquireAtCurrentLocation();

        /// <summary>
        /// The return value tells the caller whether live view recovered after the dropped frame.
        /// </summary>
        bool RecoverAfterDroppedFrame(ImagingSensorDroppedFrameException e);
    }
}
