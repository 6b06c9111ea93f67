/*
 * Bundles an image array with its ImageInfo, both set once in the constructor, and derives the
 * image's physical extent from that info.
 */
using System;
using Mango.Data;
using FenteRia;

namespace Scanner.Data
{
    public class FluorescentImage<T>
    {
        private T[,] m_image;
        private ImageInfo m_info;

        public FluorescentImage(T[,] image, ImageInfo info)
        {
            Image = image;
            Info = info;
        }

        public T[,] Image
        {
            get { return m_image; }
            private set { m_image = value; }
        }

        public ImageInfo Info
        {
            get { return m_info; }
            private set { m_info = value; }
        }

        public RectangleD Extent
        {
            get
            {
                // Extent needs both microns per pixel and a sample location, and throws instead of
                // returning a partial rectangle.
                if (Info.InstrumentConfiguration == null || !Info.InstrumentConfiguration.MicronsPerPixel.HasValue)
                    throw new InvalidOperationException("Pixel width must be specified to obtain the extent of a fluorescent image");
                if (!Info.SampleLocation.HasValue)
                    throw new InvalidOperationException("Sample location must be specified to obtain the extent of a fluorescent image");

                var un = Info.InstrumentConfiguration.MicronsPerPixel.Value;
                // The origin is the sample's XY and the size is pixels times microns per pixel, so
                // 512x512 pixels at 0.5 gives 256x256.
                return new RectangleD(Info.SampleLocation.Value.XY, new SizeD(un, un) * Info.ImageSize);
            }
        }

        public MonoImageWithExtent<T> ImageWithExtent
        {
            // Reads Extent on each access, so it throws under the same conditions.
            get { return new MonoImageWithExtent<T> { Image = Image, Extent = Extent }; }
        }
    }
}
