using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using Cyvirel.ImageMath;
using FenteRia;

using Mango.Tiff;
using Mango.Data;
using Mango.Views;

using ZXing;
using ZXing.Common;
using ZXing.Multi;


namespace Scanner.Data {
    /// <summary>
    /// Decodes barcodes, typically on label images.  This implementation
    /// is backed by <a href="https://github.com/micjahn/ZXing.Net">ZXing</a>.
    /// </summary>
    public static partial class LabelTextDecoder {

        public enum BarcodeFormats {
            NoFormat = 0,
            OneDFormats = 1,
            TwoDFormats = 2,
            AllFormats = 3,
            Datamatrix,
            PDF417,
            QRCode,
            Aztec,
            Maxicode,
            Code39,
            // Name other parts call NoFormat by.
            None = NoFormat
        }

        private static List<BarcodeFormat> OneDFormats() {
            return new List<BarcodeFormat> { BarcodeFormat.All_1D };
        }

        private static List<BarcodeFormat> TwoDFormats() {
            return new List<BarcodeFormat> { 
                BarcodeFormat.DATA_MATRIX, BarcodeFormat.PDF_417, 
                BarcodeFormat.QR_CODE, BarcodeFormat.AZTEC, 
                BarcodeFormat.MAXICODE 
            };
        }

        public static string DisplayName(BarcodeFormats formats) {
            switch (formats) {
            case BarcodeFormats.NoFormat:
                return "No format";
            case BarcodeFormats.OneDFormats:
                return "1D";
            case BarcodeFormats.TwoDFormats:
                return "2D";
            case BarcodeFormats.Datamatrix:
                return "Datamatrix";
            case BarcodeFormats.PDF417:
                return "PDF417";
            case BarcodeFormats.QRCode:
                return "QRCode";
            case BarcodeFormats.Aztec:
                return "Aztec";
            case BarcodeFormats.Maxicode:
                return "Maxicode";
            case BarcodeFormats.AllFormats:
                return "All";
            default:
                return $"Unknown ({formats})";
            }
        }

        /// <summary>
        /// Decodes a barcode of the selected kind of formats and returns the associated text.
        /// </summary>
        /// <param name="image">image to search for a barcode</param>
        /// <param name="formats">One of the valid BarcodeFormats</param>
        /// <returns>barcode value, or null if no format is selected</returns>
        public static string Decode(RgbImageWithExtent image, BarcodeFormats formats) {
            if (formats == BarcodeFormats.NoFormat) return null;
            // The map is rebuilt on every call. An enum value missing from it would throw
            // KeyNotFoundException here, outside the try in the other overload.
            var o = new Dictionary<BarcodeFormats, Options> {
                [BarcodeFormats.OneDFormats] = Options.OneD,
                [BarcodeFormats.TwoDFormats] = Options.TwoD,
                [BarcodeFormats.AllFormats] = Options.All,
                [BarcodeFormats.Datamatrix] = new Options(BarcodeFormat.DATA_MATRIX),
                [BarcodeFormats.PDF417] = new Options(BarcodeFormat.PDF_417),
                [BarcodeFormats.QRCode] = new Options(BarcodeFormat.QR_CODE),
                [BarcodeFormats.Aztec] = new Options(BarcodeFormat.AZTEC),
                [BarcodeFormats.Maxicode] = new Options(BarcodeFormat.MAXICODE),
                [BarcodeFormats.Code39] = new Options(BarcodeFormat.CODE_39)
            }[formats];
            return Decode(image, o);
        }

        /// <summary>
        /// Decodes a barcode and returns the associated text.
        /// </summary>
        /// <remarks>
        /// This method creates a collection of small subimages and attempts
        /// to read a barcode in each of them.  
        /// The first subimage where a barcode is identified ends the search, and
        /// that barcode value is returned.
        /// </remarks>
        /// <param name="image">image to search for a barcode</param>
        /// <returns>barcode value, if found, otherwise empty</returns>
        public static string Decode(RgbImageWithExtent image, Options options = null) {
            if (options == null) options = new Options();
            // 2D formats are searched first, in their own pass. Only formats outside TwoDFormats,
            // such as All_1D, go into the second pass, so a 1D code is reported only when no 2D
            // code decodes.
            var decoder = options.Format.Intersect(TwoDFormats()).ToList();
            var alternative = options.Format.Except(decoder).ToList();

            try {
                Result result = null;
                
                // try 2D first
                if (decoder.Any()) {
                    result = GetBarcode(image, options, decoder);
                }

                // if not found, try the remaining formats
                if (result == null && alternative.Any()) {
                    result = GetBarcode(image, options, alternative);
                }

                // if still no result, then no barcode
                if (result == null) {
                    Log.TraceInformation("No barcode was recognizeable.");
                    // An empty string means no barcode was found or decoding failed. Null is
                    // returned only by the format-enum overload when NoFormat is selected, so
                    // callers must tell these two apart.
                    return string.Empty;
                }

                // got one!
                Log.TraceInformation("Barcode {0} recognized: {1}",
                                     result.BarcodeFormat.ToString(), result.Text);
                return result.Text;
            } catch(Exception ex) {
                Log.TraceError("Inadequate information in image to determine a barcode", ex);
                return String.Empty;
            }
        }

       
        /// <summary>
        /// Options for barcode reading
        /// </summary>
        public class Options {

            /// <summary>
            /// Convenience method for all options
            /// </summary>
            public static Options All = new Options();

            /// <summary>
            /// Convenience method to initialize for 1D barcode formats only
            /// </summary>
            public static Options OneD = new Options {
                Format = OneDFormats()
            };

            /// <summary>
            /// Convenience method to initialize for 2D barcode formats only
            /// </summary>
            public static Options TwoD = new Options {
                Format = TwoDFormats()
            };

            /// <summary>
            /// Select a single format (see #Format to specify multiple formats)
            /// </summary>
            /// <param name="format">the barcode format to search for</param>
            public Options(BarcodeFormat format) : this() {
                Format = new List<BarcodeFormat> { format };
            }

            // Sensible defaults
            public Options() {
                // Pixel size seems to be about 38 microns.  Use larger radius to reduce speckles
                BlurRadius = 1.5;
                // The default reads every format, so both the 2D and the 1D passes run.
                Format = OneDFormats().Concat(TwoDFormats()).ToList();
                MaxRotate = 3;
                OutputPath = null;
                Margin = 20;
            }

            /// <summary>
            /// Amount of blurring done on the image
            /// </summary>
            /// <remarks>
            /// Changing this value will changed the barcode readability.  
            /// In particular, decrease the value to see more detail, where the
            /// more detail exists the fewer barcodes will be found.
            /// </remarks>
            public double BlurRadius { get; set; }

            /// <summary>
            /// Barcode formats that are included for search
            /// </summary>
            public List<BarcodeFormat> Format { get; set; }

            /// <summary>
            /// Maximum range of angle rotation for subimage decoding
            /// </summary>
            /// <remarks>
            /// This value should increase the effectiveness of the candidate
            /// search, but will slow things down.
            /// 
            /// The value is in degrees, and should be set to lower than 10
            /// to be effective.  Should be set to 0 to stop checking rotations
            /// </remarks>
            public int MaxRotate { get; set; }

            /// <summary>
            /// Output path where barcode process images are stored.
            /// </summary>
            public string OutputPath { get; set; }

            /// <summary>
            /// Margin around the barcodes before performing the barcode analysis
            /// </summary>
            public int Margin { get; set; }

            /// <summary>
            /// Whether 1D formats are read
            /// </summary>
            public bool Includes1D { get { return Format.Contains(BarcodeFormat.All_1D); } }

            /// <summary>
            /// Whether any 2D formats are read
            /// </summary>
            public bool Includes2D { get { return Format.Intersect(TwoDFormats()).Count() > 0; } }
        }


        /// <summary>
        /// Attempt to get the barcode from the image.  
        /// The frame of the image should be exclusively the label, otherwise it
        /// will likely not find the barcode.
        /// </summary>
        /// <remarks>
        /// The barcode may be upside-down or sideways.  It methodically tries
        /// different ways to read it.  Nominally, the image should be at a
        /// resolution so that the width of a single stripe of the barcode 
        /// takes about 4 pixels.
        /// </remarks>
        /// <returns>ZXIng Result object or null if no result can be determined</returns>
        private static Result GetBarcode(
            RgbImageWithExtent image,
            Options options,
            List<BarcodeFormat> formats
        ) {
            Result candidate = null;
            // Candidates are produced lazily, in order, and the loop stops at the first decode.
            // Later, more expensive candidates such as rotations are never computed once an
            // earlier one succeeds.
            foreach (var x in GetImageAsByteArrays(image, options)) {
                candidate = CreateReader(false, formats).Decode(x.Bits(), x.Size().Width, x.Size().Height, x.Format());
                // The quadrant reader is tried only when the plain reader fails and the candidate
                // is not flagged full. Framed labels and whole-label rotations get this second
                // pass. Subregion crops and their rotations are flagged full and skip it, since
                // they are already small.
                if (candidate == null && !x.IsFull()) {
                    candidate = CreateReader(true, formats).Decode(x.Bits(), x.Size().Width, x.Size().Height, x.Format());
                }
                if (candidate != null) break; // Got the barcode
            }
            return candidate;
        }

        /// <summary>
        /// Creates a reader restricted to the given formats
        /// </summary>
        /// <param name="byQuadrant">whether the image is also searched quadrant by quadrant</param>
        /// <param name="formats">barcode formats to look for</param>
        private static BarcodeReader CreateReader(bool byQuadrant, List<BarcodeFormat> formats) {
            Reader reader;
            if (!byQuadrant) {
                reader = new MultiFormatReader();
            } else {
                reader = new ByQuadrantReader(new MultiFormatReader());
            }
            var barcodeReader = new BarcodeReader(reader, null, null);
            // TryHarder trades speed for a more thorough search. AutoRotate lets ZXing also try
            // rotated orientations of each candidate, which covers barcodes that are sideways or
            // upside down.
            barcodeReader.Options = new DecodingOptions { PossibleFormats = formats, TryHarder = true };
            barcodeReader.AutoRotate = true;
            return barcodeReader;
        }

        /// <summary>
        /// Returns an enumerable containing the various image conversions of the image that correspond to candidate
        /// subimages, a rotation series of sublayers (candidates for barcode reading
        /// </summary>
        /// <returns>The image as rectangularly framed byte arrays.</returns>
        /// <param name="image">Image.</param>
        private static IEnumerable<BarcodeImage> GetImageAsByteArrays(RgbImageWithExtent image, Options options) {

            // The unprocessed color image is the first candidate
            var byteCount = DrawingUtil.Area(image.ImageSizePixels) * 3;
            var rgb = new byte[byteCount];
            Buffer.BlockCopy(image.Image, 0, rgb, 0, byteCount);
            yield return new BarcodeImage(image.ImageSizePixels, rgb, RGBLuminanceSource.BitmapFormat.RGB24);

            // The label is bounded by the largest bright region of the blurred, filtered image.
            var filtered = MedianFilter(image);
            var blurred = Blur(filtered, options.BlurRadius, image.PixelSizeMicrons.Width);
            var trimmed = ReduceRegion(blurred);
            // Rounds the crop width down to a multiple of 4, e.g. 1037 becomes 1036; the height is
            // left unchanged. Because the integer division discards the remainder, the crop only
            // ever shrinks and never reaches past the region found by ReduceRegion.
            trimmed.Width = 4 * (trimmed.Width / 4);  // because the encoding expects a multiple of 4

            byte[,] framed = null;
            byte[,] blurredFramed = null;
            Extent.ExtractRegion(ref framed, filtered, trimmed);
            // With a zero or negative BlurRadius, Blur returns the filtered image itself. The
            // separate blurred crop is then skipped, and working falls back to the unblurred
            // frame.
            if (options.BlurRadius > 0) {
                Extent.ExtractRegion(ref blurredFramed, blurred, trimmed);
            }
            SaveImage(framed, options, "label.ext");
            if (options.BlurRadius > 0) {
                SaveImage(blurredFramed, options, "blurred.ext");
            }

            // Include the framed label as barcode candidate
            var framedSize = ArrayUtil.Size(framed);
            byte[,] working;
            if (options.BlurRadius > 0) {
                working = blurredFramed;
                // The blurred frame is offered before the sharp frame, because blurring reduces
                // speckle noise.
                yield return new BarcodeImage(framedSize, BitsFromImageArray(blurredFramed), RGBLuminanceSource.BitmapFormat.Gray8);
            } else {
                working = framed;
            }
            yield return new BarcodeImage(framedSize, BitsFromImageArray(framed), RGBLuminanceSource.BitmapFormat.Gray8);

            // Collect the array of rectangles that are likely subregions containing a barcode.
            if (options.Includes2D) {
                var finderOptions = new BarcodeFinder.Options { OutputPath = options.OutputPath };
                foreach (var candidate in BarcodeFinder.FindCandidates(framed, finderOptions)) {
                    var extent = candidate;
                    // Inflate can push the rectangle outside the frame, and Intersect clips it
                    // back. ReplicateBorder fills any edge that still falls outside.
                    extent.Inflate(options.Margin, options.Margin);
                    extent.Intersect(new Rectangle(Point.Empty, framedSize));
                    byte[,] subimage = null;
                    Extent.ExtractRegion(ref subimage, working, extent, BORDER.ReplicateBorder);
                    SaveImage(subimage, options, $"subimage_{extent}.ext");
                    // The subregion crop is flagged full, so GetBarcode never runs the quadrant
                    // reader on it.
                    yield return new BarcodeImage(extent.Size, BitsFromImageArray(subimage), RGBLuminanceSource.BitmapFormat.Gray8, true);

                    if (options.MaxRotate > 0) {
                        foreach (var rotated in ImageAtRotations(subimage, extent.Size, options)) {
                            // Rotations of a subregion are flagged full too. Rotations of the
                            // whole label keep the default and still get the quadrant pass.
                            rotated.SetIsFull(true);
                            yield return rotated;
                        }
                    }
                }
            }

            if (options.Includes1D) {
                // Range over various rotations of the label image.
                foreach (var x in ImageAtRotations(working, framedSize, options)) {
                    yield return x;
                }
            }
        }



        /// <summary>
        /// Apply a gaussian blur by convolving the image against a 
        /// 1-dimensional Gaussian mask, applied in the X and Y directions.
        /// </summary>
        /// <returns>the blurred image</returns>
        /// <param name="image">high spatial-frequency image, will be transformed to low-frequency</param>
        /// <param name="radius">blur kernel radius, typically about 1.5</param>
        /// <param name="pixelSize">pixel size in microns</param>
        static byte[,] Blur(byte[,] image, double radius, double pixelSize) {
            byte[,] result = null;
            if (radius > 0) {
                // The radius is scaled by 25.4 over the pixel size in microns. With the default
                // radius of 1.5 and 38 micron pixels this gives about 1.0 pixel, so the kernel
                // half width is 4 * ceil(1.0) = 4 and the mask has 9 taps.
                var kernel = GetGaussianKernel(radius * 25.4 / pixelSize);
                Transform.ConvolveImageWithKernel(ref result, image, kernel, kernel);
            } else {
                result = image;
            }
            return result;
        }

        // maxKernelWidth is limited to this value, just in case radius becomes
        // unevenly large
        const int maxKernelHalfWidth = 25;

        /// <summary>
        /// Gets the gaussian kernel.
        /// </summary>
        /// <remarks>
        /// This kernel is a one-dimensional gaussian, as would be used for blurring
        /// in one direction.
        /// </remarks>
        /// <returns>The gaussian kernel.</returns>
        /// <param name="radius">Radius in pixels, width/2 of the gaussian </param>
        private static float[] GetGaussianKernel(double radius) {
            // The half width is capped at maxKernelHalfWidth, so the mask never exceeds 51 taps.
            // Once the cap applies, the Gaussian is truncated before 4 sigma, and the
            // normalisation below still makes the taps sum to 1.
            var halfWidth = Math.Min(maxKernelHalfWidth, (int)(4 * Math.Ceiling(radius)));
            var mask = Enumerable
                .Range(0, 1 + 2 * halfWidth)
                .Select(n => (float)Math.Exp(-.5 * Math.Pow((n - halfWidth) / radius, 2)))
                .ToArray();
            var sumMask = mask.Sum();
            // Dividing by the sum keeps overall brightness unchanged after convolution. Without
            // it, the fixed 128 threshold in ReduceRegion would select a different region.
            return mask.Select(v => v / sumMask).ToArray();
        }

        /// <summary>
        /// From the mask, identify where to crop the image that will isolate
        /// the label image.
        /// </summary>
        private static Rectangle ReduceRegion(byte[,] image)
        {
            byte[,] mask = null;
            // The fixed threshold of 128 relies on MedianFilter having stretched contrast across 0
            // to 255 first. Reordering these steps changes which pixels count as label.
            Segmentation.Threshold(ref mask, image, 128);
            ushort[,] labeled = null;
            Segmentation.LabelImage(ref labeled, mask, true);

            Dictionary<ushort, int> size = null;
            Inspect.RegionSizesMask(ref size, labeled, mask);

            // Guess that the label region is the largest region
            var largestLabel = size
                .OrderBy(pair => pair.Value)
                .Last().Key;

            return Inspect.LabelBoundingRect(labeled, largestLabel);
        }

        static byte[,] MedianFilter(RgbImageWithExtent image) {
            byte[,] result = null;
            NonlinearFilters.MedianOfLayers(ref result, image.Image);

            byte[] range = null;
            Inspect.PopulationLimits(ref range, result);
            // The lower stretch limit is raised to at least 50. Dark outliers below that therefore
            // do not compress the rest of the range, and everything at or below the limit maps to
            // 0.
            Transform.Stretch(ref result, result, (byte)0, (byte)255, 
                              Math.Max((byte)50, range[0]), range[1],
                              clip: true); // enhance contrast
            return result;

        }


        /// <summary>
        /// Generate the populations of images that are derived from a barcode candidate image.
        /// The candidate image is rotated over a series of angles, alternating
        /// positive and negative, and each rotation is returned as a byte array.
        /// </summary>
        /// <returns>The at rotations.</returns>
        /// <param name="candidateImage">Candidate image.</param>
        /// <param name="size">Size.</param>
        /// <param name="options">Options giving the maximum angle and the output path.</param>
        private static IEnumerable<BarcodeImage> ImageAtRotations(
            byte[,] candidateImage,
            Size size,
            Options options
        ) {
            // Angles alternate in sign and grow by one degree, so small tilts are tried before
            // large ones. A MaxRotate of 0 or less produces nothing.
            for (int angle = 1; angle <= options.MaxRotate; ++angle) {
                yield return new BarcodeImage(size, ImageFromArray(candidateImage, size, angle, options.OutputPath), RGBLuminanceSource.BitmapFormat.RGB24);
                yield return new BarcodeImage(size, ImageFromArray(candidateImage, size, -angle, options.OutputPath), RGBLuminanceSource.BitmapFormat.RGB24);
            }
        }

        /// <summary>
        /// Convert a byte array to a bitmap.  Only relevant for Grayscale
        /// images.  Needed for debugging purposes
        /// </summary>
        /// <returns>bitmap representation or null if no image</returns>
        /// <param name="arr">a vector of pixel values in line-wise order</param>
        /// <param name="size">dimension of the result, rows x cols</param>
        public static Bitmap ImageFromRawArray(byte[] arr, Size size) {
            Bitmap bmp = new Bitmap(size.Width,
                                    size.Height,
                                    PixelFormat.Format8bppIndexed);
            var rect = new Rectangle(Point.Empty, size);
            BitmapData bmpData = bmp.LockBits(rect,
                                              ImageLockMode.ReadWrite, bmp.PixelFormat);
            IntPtr ptr = bmpData.Scan0;
            // Copies the pixels as one contiguous block. This matches the bitmap only when the
            // stride equals the width, which holds for widths that are a multiple of 4.
            System.Runtime.InteropServices.Marshal.Copy(arr, 0, ptr, DrawingUtil.Area(size));
            bmp.UnlockBits(bmpData);
            return bmp;
        }

        static byte[] BitsFromBitmap(Bitmap bmp) {
            // Rows are copied one at a time because Stride can include padding. The packed result
            // has exactly width * 3 bytes per row, as RGB24 decoding expects.
            byte[] rgbValues = new byte[bmp.Width * bmp.Height * 3];
            var bmpData = bmp.LockBits(new Rectangle(0, 0,
                                                     bmp.Width, bmp.Height),
                ImageLockMode.ReadWrite,
                PixelFormat.Format24bppRgb);
            var rowLength = bmp.Width * 3;
            for (int row = 0; row < bmp.Height; ++row) {
                Marshal.Copy(bmpData.Scan0 + row * bmpData.Stride, rgbValues, row * rowLength, rowLength);
            }
            bmp.UnlockBits(bmpData);
            return rgbValues;
        }

        static byte[] BitsFromImageArray(byte[,] candidateImage) {
            var size = DrawingUtil.Area(ArrayUtil.Size(candidateImage));
            var result = new byte[size];
            // BlockCopy on a [height, width] array copies in row-major order, which gives the
            // line-wise layout that Gray8 expects.
            Buffer.BlockCopy(candidateImage, 0, result, 0, size);
            return result;
        }

        static byte[,] ByteArray2DFromBytes(byte[] result, Size size) {
            var candidateImage = new byte[size.Height, size.Width];
            Buffer.BlockCopy(result, 0, candidateImage, 0, DrawingUtil.Area(size));
            return candidateImage;
        }

        /// <summary>
        /// Rotates a grayscale image by an angle and returns its RGB pixel values.
        /// </summary>
        /// <param name="candidateImage"></param>
        /// <param name="size"></param>
        /// <param name="angleDegrees"></param>
        /// <param name="outputPath">folder where the rotated image is stored, if not null</param>
        /// <returns></returns>
        private static byte[] ImageFromArray(byte[,] candidateImage, Size size, float angleDegrees, string outputPath) {
            var bmp = RotateImage(ImageViewUtils.ConvertByteArrayToBitmap(candidateImage), angleDegrees, Color.White);
            if (outputPath != null) {
                // The file name depends only on the angle. Every subregion, and the whole label,
                // writes to the same file at a given angle, so each one overwrites the last.
                var fileName = $"subimage_{angleDegrees}.tif";
                bmp.Save(Path.Combine(outputPath, fileName), ImageFormat.Tiff);
            }
            return BitsFromBitmap(bmp);
        }

        /// <summary>
        /// Rotates an image, acting like 'layer rotate' as applies to images
        /// </summary>
        /// <returns>new image layer, horizontally, vertically sized</returns>
        /// <param name="inputImage">Input image.</param>
        /// <param name="angleDegrees">Angle degrees.</param>
        /// <param name="backgroundColor">Background color.</param>
        public static Bitmap RotateImage(Image inputImage, float angleDegrees, Color backgroundColor) {
            if (angleDegrees == 0) {
                // For an angle of zero, a clone is returned so the caller always receives a new
                // bitmap.
                return (Bitmap)inputImage.Clone();
            }
            var W = (float)inputImage.Width;
            var H = (float)inputImage.Height;
            var scale = 1f;
            // The output keeps the input size, so the rotated corners are clipped and the exposed
            // areas take the background colour. White blends in with the label stock.
            var bitmap = new Bitmap((int)W, (int)H, inputImage.PixelFormat);
            using (var graph = Graphics.FromImage(bitmap)) {
                graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graph.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                if (backgroundColor != Color.Transparent)
                    graph.Clear(backgroundColor);
                // Moving the origin to the centre before rotating makes the rotation turn about
                // the image centre. The second translate puts the image back so it is drawn
                // centred.
                graph.TranslateTransform(W / 2, H / 2);

                if (scale != 1f)
                    graph.ScaleTransform(scale, scale);

                graph.RotateTransform(angleDegrees);
                graph.TranslateTransform(-inputImage.Width / 2f, -inputImage.Height / 2f);

                graph.DrawImage(inputImage, 0, 0, inputImage.Width, inputImage.Height);
            }
            return bitmap;
        }

        static void SaveImage(byte[,] image, Options options, string fileName) {
            // Intermediate images are written only when an output path is set. A null or blank
            // path disables saving.
            if (! String.IsNullOrWhiteSpace(options.OutputPath)) {
                Support.Write(image, Path.Combine(options.OutputPath, fileName));
            }
        }

        /// <summary>
        /// A helper class that includes a number of data items that are packed
        /// for the barcode decoder, but are unpacked for the barcode decoder
        /// </summary>
        private class BarcodeImage {
            private Size _size;
            private byte[] _image;
            private RGBLuminanceSource.BitmapFormat _format;
            private bool _isFull;

            public BarcodeImage(Size size, byte[] bits, RGBLuminanceSource.BitmapFormat format, bool isFull = false) {
                SetSize(size);
                SetBits(bits);
                SetFormat(format);
                SetIsFull(isFull);
            }

            public Size Size() {
                return _size;
            }
            public void SetSize(Size value) {
                _size = value;
            }
            public byte[] Bits() {
                return _image;
            }
            public void SetBits(byte[] value) {
                _image = value;
            }
            public RGBLuminanceSource.BitmapFormat Format() {
                return _format;
            }
            public void SetFormat(RGBLuminanceSource.BitmapFormat value) {
                _format = value;
            }
            public bool IsFull() {
                return _isFull;
            }
            public void SetIsFull(bool value) {
                _isFull = value;
            }

        }
    }
}
