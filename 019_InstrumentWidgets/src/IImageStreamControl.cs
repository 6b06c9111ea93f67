using System;

namespace InstrumentWidgets
{
    /// <summary>
    /// Controls a stream of images on an image view.
    /// </summary>
    public interface IImageStreamControl
    {
        /// <summary>
        /// This event is raised with an integer sharpness value.
        /// </summary>
        event Action<int> SharpnessUpdateEvent;

        /// <summary>
        /// This property turns live streaming on or off.
        /// </summary>
        bool StreamLive { get; set; }

        void ClearImage();
    }

    /// <summary>
    /// Controls a stream of images on an image view that has mutable settings.
    /// </summary>
    public interface IImageStreamView : IImageStreamControl
    {
        /// <summary>
        /// These settings are exposed read-only. The settings objects themselves may still be
        /// changed.
        /// </summary>
        Mango.Views.MonoImageViewSettings MonoImageViewSettings { get; }
        Mango.Views.RgbImageViewSettings RgbImageViewSettings { get; }
    }
}
