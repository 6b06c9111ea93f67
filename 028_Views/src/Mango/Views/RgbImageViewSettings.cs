using Mango.Serialization;

namespace Mango.Views {
    /// <summary>
    /// Settings of a three-channel view drawn by an RGB picture renderer (RgbRenderer or a
    /// subclass such as the cube renderer).
    /// </summary>
    [MangoSerialization(SerializeAs = "RgbImageViewSettings")]
    public class RgbImageViewSettings : ImageViewTypeSettings {
        public RgbImageViewSettings() : this(ImageViewType.EImageView_RGB) {
            this.Name = "RGB Image View";
        }

        protected RgbImageViewSettings(ImageViewType type) : base(type) {
            // One brightness, contrast and gamma per channel, so they can be set before the first draw.
            (PictureRenderer as IBcgAdjustable).SetBcg(new float[3], new float[3], new float[] { 1f, 1f, 1f });
        }
    }
}
