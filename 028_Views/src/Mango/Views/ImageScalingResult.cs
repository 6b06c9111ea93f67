/*
 * Holds an array of decimal scale ranges together with a three-dimensional byte image. Only this
 * assembly can create one, through the internal constructor. The getters return the stored arrays
 * themselves rather than copies.
 */
using Mango.Data;

namespace Mango.Views
{
    public class ImageScalingResult
    {
        private SerializableRange<decimal>[] m_scaleRanges;
        private byte[,,] m_scaledImage;

        internal ImageScalingResult(SerializableRange<decimal>[] scaleRanges, byte[,,] scaledImage)
        {
            m_scaleRanges = scaleRanges;
            m_scaledImage = scaledImage;
        }

        public SerializableRange<decimal>[] ScaleRanges
        {
            get
            {
                return m_scaleRanges;
            }
        }

        public byte[,,] ScaledImage
        {
            get
            {
                return m_scaledImage;
            }
        }
    }
}
