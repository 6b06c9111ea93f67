using System;
using System.Linq;
using System.Drawing;
using FenteRia;

namespace Mango.Data
{
    /// <summary>
    /// A data type for holding an image stored with its pixel extent and coordinate extent
    /// </summary>
    /// <typeparam name="TArray">An array-like class</typeparam>
    public abstract class ImageWithExtent<TArray>
    {

        /// <summary>
        /// The extent of the image in physical coordinates (e.g., microns)
        /// </summary>
        public RectangleD Extent { get; set; }

        /// <summary>
        /// The image array
        /// </summary>
        /// <remarks>
        /// The type could be a single array, but generally I'm thinking this will be either a list or an array of arrays
        /// </remarks>
        public TArray Image { get; set; }

        /// <summary>
        /// The dimensions of the image in pixels
        /// </summary>
        public abstract Size ImageSizePixels { get; }

        /// <summary>
        /// Returns the size of each pixel in microns
        /// </summary>
        public SizeD PixelSizeMicrons => Extent.Size / ImageSizePixels;
        
        /// <summary>
        /// Transforms a point from pixel coordinates into sample coordinates
        /// </summary>
        /// <param name="p">The point in the pixel coordinate system</param>
        /// <returns>The point in the sample coordinate system</returns>
        public PointD MapToSample(Point p) => p.MapToSample(ImageSizePixels, Extent);
        
        /// <summary>
        /// Transforms a point from sample coordinates into pixel coordinates
        /// </summary>
        /// <param name="s">The point in the sample coordinate system</param>
        /// <returns>The point in the pixel coordinate system</returns>
        public Point MapToPixel(PointD s) => s.MapToImage(Extent, ImageSizePixels);

        /// <summary>
        /// Shifts the extent of this image so that its pixels match exactly the grid (but not location!) of the other image. 
        /// </summary>
        /// <remarks>
        /// This function will pixel-register the current image that is calling the function to the given image.
        /// 
        /// If the two images do not have the same pixel size, throws an ArgumentException
        /// 
        /// Note that modifying the Extent in this function may mean 
        /// that the function from pixel to sample coordinates MapToPixel
        /// may no longer be accurate. For exampe, if the map to pixel space 
        /// function x_pixel = a*x_sample + b, then modifying the extent will 
        /// also modify the b parameter, which means the function will no 
        /// longer be accurate. Any calls to MapToPixel will be out of date 
        /// until they are recreated. 
        /// </remarks>
        /// <typeparam name="T">The Image type. Can be different from this object's type</typeparam>
        /// <param name="toImage">The image whose pixel grid to match</param>
        /// <param name="eps">Increase this number to allow the routine to tolerate images with pixel sizes that are slightly off</param>
        /// <exception cref="ArgumentException">If the images have incompatible pixel sizes, an exception is thrown</exception>
        public void ForcePixelRegistrationTo<T>(ImageWithExtent<T> toImage, double eps = 1e-6)
        {
            // Check that the pixel sizes are more or less equal
            var d = toImage.PixelSizeMicrons / PixelSizeMicrons - new SizeD(1, 1);
            // The ratio minus one is the relative mismatch per axis, so eps is a relative
            // tolerance. For example, pixel sizes of 0.50 and 0.5000001 microns give a difference
            // near 2e-7, which passes with the default eps of 1e-6.
            if (d.Distance > eps)
            {
                // Throwing here leaves Extent unchanged, so a failed call never moves the image.
                throw new ArgumentException("Image pixel sizes must be compatible when forcing pixel registration. " +
                    string.Format("PixelSizeMicons[From, To] = [{0}, {1}]", toImage.PixelSizeMicrons, PixelSizeMicrons));
            }

            // Map the pixel to the new coordinate space
            var p = toImage.MapToSample(toImage.MapToPixel(Extent.Location));
            // Mapping this image's corner into the other image's pixels and back snaps it to the
            // nearest point on that image's grid. For example, a corner 0.3 pixels off the other
            // image's grid moves onto a grid point, while the size stays as it was.
            var ex = Extent;
            // Only the location changes. This keeps PixelSizeMicrons the same, which is why the
            // size check above still holds after the shift.
            Extent = new RectangleD(p, ex.Size);
        }
    }
}
