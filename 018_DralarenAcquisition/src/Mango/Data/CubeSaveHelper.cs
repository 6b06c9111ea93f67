/*
 * Saves a cube as an IM3 file with a rendered preview image. SaveIM3WithThumbnail renders the cube
 * through an ImageView set up by MakeCubeViewSettings with normal contrast, and copies the
 * rendered picture into a bitmap. It round-trips that bitmap through a temporary TIFF file, draws
 * the decoded TIFF back onto it and passes it to SaveAsIm3. MakeCubeViewSettings chooses raw or
 * min/max scaling from the imaging mode.
 */
using System.CodeDom.Compiler;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Mango.Views;

namespace Mango.Data
{
    public static class CubeSaveHelper
    {
        public static void SaveIM3WithThumbnail(this Cube cube, string fullCubePath, CubeWeightingBase colorWeighting)
        {
            // Because keepFiles is false, the temporary TIFF is deleted when the collection is
            // disposed, which happens after SaveAsIm3 has run inside this block.
            using (var tempFiles = new TempFileCollection(Path.GetTempPath(), false))
            {
                string thmubnailPath = tempFiles.AddExtension(".tif", false);
                ImageView imageView = new ImageView(MakeCubeViewSettings(cube.Info.ImagingMode, colorWeighting, false));
                imageView.DataEntry = new SnapshotVanListEntry(new SnapshotVan(new DataCart(cube)));
                Image image = imageView.PictureBox.Image;
                // The preview is a new bitmap copied from the picture box image at the same size,
                // so later drawing never changes the view's own image.
                using (Bitmap preview = new Bitmap(image, image.Size))
                {
                    preview.Save(thmubnailPath, ImageFormat.Tiff);
                    // The file stream stays open while Image.FromStream decodes the TIFF and the
                    // result is copied into tiffThumb.
                    using (FileStream fs = new FileStream(thmubnailPath, FileMode.Open, FileAccess.Read))
                    {
                        using (Bitmap tiffThumb = new Bitmap(Image.FromStream(fs)))
                        {
                            using (Graphics g = Graphics.FromImage(preview))
                            {
                                // Drawing at the origin overwrites the preview with the pixels as
                                // they were decoded from the TIFF, so the thumbnail that SaveAsIm3
                                // receives matches what the TIFF encoding kept.
                                g.DrawImage(tiffThumb, Point.Empty);
                                cube.SaveAsIm3(fullCubePath, preview);
                            }
                        }
                    }
                }
            }
        }

        public static ViewSettings MakeCubeViewSettings(EImagingMode imagingMode, CubeWeightingBase colorWeighting, bool useEnhancedContrast)
        {
            var viewSettings = new ViewSettings();
            viewSettings.CurrentType = ViewSettings.ViewType.EView_Image;
            var imageViewSettings = viewSettings.ImageViewSettings;
            imageViewSettings.CurrentType = ImageViewType.EImageView_Cube;
            // CurrentSettings is read only after CurrentType has been set to the cube view, and
            // the cast throws InvalidCastException if it returns any other settings type.
            CubeImageViewSettings cubeViewSettings = (CubeImageViewSettings)imageViewSettings.CurrentSettings;
            cubeViewSettings.SetBrightnessContrastAllLayers(0f, 0f);
            // Enhanced contrast uses gamma 1 and otherwise 1.8; SaveIM3WithThumbnail always passes
            // false, so its thumbnails use 1.8.
            float useGamma = useEnhancedContrast ? 1f : 1.8f;
            cubeViewSettings.SetGammaAllLayers(useGamma);
            cubeViewSettings.ColorWeighting = colorWeighting;

            if (imagingMode == EImagingMode.im_Brightfield)
            {
                // Bitmap will contain values in [0..255] range.
                cubeViewSettings.ScalingType = ScalingType.est_Raw;
                // Three identical 0 to 255 limits are given, one for each entry of the array.
                cubeViewSettings.RawScaleLimits = new SerializableRange<decimal>[]
                    {new SerializableRange<decimal>(0m, 255m), new SerializableRange<decimal>(0m, 255m), new SerializableRange<decimal>(0m, 255m)};
            }
            else
            {
                // Use ScalingType.est_MinMax scaling for Reflectance modes.
                // Bitmap will have maximum contrast across all layers.
                cubeViewSettings.ScalingType = ScalingType.est_MinMax;
                // Together with est_MinMax, this makes the minimum and maximum come from all
                // layers at once, not from each layer separately.
                cubeViewSettings.ScaleAcrossLayers = true;
            }

            return viewSettings;
        }
    }
}
