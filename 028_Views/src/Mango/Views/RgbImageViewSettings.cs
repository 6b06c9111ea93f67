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
        }
    }
}
