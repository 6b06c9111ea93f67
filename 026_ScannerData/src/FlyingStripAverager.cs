using System;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using ImageMath = Cyvirel.ImageMath;

namespace Scanner.Data
{
    /// <summary>
    /// Report the combination of multiple fluorescent strips into a single full scan.
    /// </summary>
    public class FlyingStripAverager
    {
        private readonly Size stripSize;
        private readonly double originX;
        private readonly double pixelWidth;
        private readonly byte maxFrameDepth;

        private uint[,] ongoingAccumulation;
        private byte[] columnWiseFrameCount;

        /// <summary>
        /// The strip's pixel grid is fixed at originX with a spacing of pixelWidth. Each column
        /// counts its frames in a byte, capped by maxFrameDepth.
        /// </summary>
        public FlyingStripAverager(Size stripSize, double originX, double pixelWidth, byte maxFrameDepth)
        {
            this.stripSize = stripSize;
            this.originX = originX;
            this.pixelWidth = pixelWidth;
            this.maxFrameDepth = maxFrameDepth;

            this.ongoingAccumulation = new uint[this.stripSize.Height, this.stripSize.Width];
            this.columnWiseFrameCount = new byte[this.stripSize.Width];
        }

        /// <summary>
        /// Resets instance to its initial state, so it can average another series of fluorescent strips.
        /// </summary>
        public void Clear()
        {
            ImageMath.General.Clear(ref ongoingAccumulation);
            columnWiseFrameCount.AssignAll((byte)0);
        }

        /// <summary>
        /// Save a fluorescent image to the average.
        /// </summary>
        /// <param name="frame">Handle to the input image in unmanaged memory.</param>
        /// <param name="imSize">Size of the image.</param>
        /// <param name="originX">X coordinate, in physical space, of the image's top-left corner.</param>
        public void AddFrame(IntPtr frame, Size imSize, double originX)
        {
            // The frame's physical x is rounded to the nearest column. Example: an offset of 10.4
            // um at 0.5 um per pixel gives column 21.
            var left = (int)Math.Round((originX - this.originX) / pixelWidth);
            ImageMath.Combine.StripAccumulate(this.ongoingAccumulation, this.columnWiseFrameCount, frame, imSize, left, maxFrameDepth);
        }

        /// <summary>
        /// Gets the average image from the values added so far. The resulting image can be
        /// used as an input or reference for calculations comparing against the series of strips.
        /// </summary>
        public ushort[,] TakeAverage()
        {
            // Throws while any column still has no frame, because normalizing by column would
            // otherwise divide by a zero count.
            TestComplete();
            ushort[,] image = null;
            ImageMath.Combine.StripNormalizeByColumn(ref image, this.ongoingAccumulation, this.columnWiseFrameCount);
            return image;
        }

        private void TestComplete()
        {
            if (this.columnWiseFrameCount.Any((a) => a == 0))
                throw new InvalidOperationException(string.Format("Attempt to calculate an average of fluorescent strips before getting any fluorescent image at index {0}", this.columnWiseFrameCount.FindIndex((a) => a == 0)));
        }
    }
}
