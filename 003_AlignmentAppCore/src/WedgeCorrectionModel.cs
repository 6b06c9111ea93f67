using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using Scanner.Acquisition;
using Scanner.Data;
using Rectangle = System.Drawing.Rectangle;
using Dralaren.Acquisition;
using Lego.Data;
using Lego.Util;
using FenteRia;
using Mango.Data;
using Mango.Tiff;
using Lego.Hardware;
using Lego.Acquisition;
using Scanner.Hardware;
using ImageMath = Cyvirel.ImageMath.General;

namespace AlignmentApp.Core
{
    /// <summary>
    /// Measures how far each epi filter shifts the image relative to brightfield and keeps one
    /// offset per filter for saving to config.
    /// </summary>
    public class WedgeCorrectionModel : BaseAlignmentAppModel
    {
        public event Action<MessageForUserDto> NotifyAboutWedgeCorrectionError;

        /// <summary>
        /// Easy access to the live view taker.
        /// </summary>
        public ILiveViewTaker<ushort[,]> BFLiveViewTaker { get; private set; }
        private void SetBFLiveViewTaker(ILiveViewTaker<ushort[,]> value) { BFLiveViewTaker = value; }

        /// <summary>
        /// Easy access to the sharpness tabulator.
        /// </summary>
        internal SharpnessTabulatorBF SharpnessTabulator { get; private set; }
        private void SetSharpnessTabulator(SharpnessTabulatorBF value) { SharpnessTabulator = value; }

        /// <summary>
        /// The site offset from the alignment.
        /// </summary>
        private PointD _siteOffset;

        /// <summary>
        /// The time in milliseconds to capture an image with the current LED at the specified intensity.
        /// </summary>
        private readonly float _brightfieldExposure = ConfigHelper.BrightfieldExposure10x;

        /// <summary>
        /// Epi filters to check for adjustments.
        /// </summary>
        private IEnumerable<FilterPair> _epiFilters;

        /// <summary>
        /// Results from calculation of wedge offsets.
        /// </summary>
        private readonly Dictionary<FilterPair, SizeD> _wedgeResults = new Dictionary<FilterPair, SizeD>();

        public WedgeCorrectionModel(ILegoServiceScanner scanner)
            : base(scanner)
        {
        }

        /// <summary>
        /// Updates the epi filters.
        /// </summary>
        public void UpdateFilters()
        {
            // The HSO filter is excluded, so it never gets a wedge result and is never written by
            // SaveToConfig.
            _epiFilters = HWAccess.GetFLImagingFilters(Scanner).Where(x => x.IDString != FilterInfo.HSO_FILTER_ID);
        }

        /// <summary>
        /// Updates the site offset from the aligment.
        /// </summary>
        /// <param name="offset">The site offset from the alignment.</param>
        public void UpdateSiteOffset(PointD offset)
        {
            _siteOffset = offset;
        }

        /// <summary>
        /// Moves to the grid slide and sets up for focussing.
        /// </summary>
        public void SetupForFocusStep()
        {
            // This value is always overwritten before use by the checkerboard location below.
            var region = new SizeD(0, 0);
            var slide = ConfigHelper.SetupCarrierGridSlide;

            // Get the correct location to focus on
            region = GridSlideInfo.CheckerBoard2Location;
            var startPos = region.ToPointD;
            // Region size is in the same units as the stage position passed with it.
            var regionSize = new SizeD(3000, 2000);

            MoveToAlignmentRegion(slide, startPos, regionSize);

            // Starts the focus search from Z = 0 so every run begins at the same height.
            Scanner.MoveToZ(0);

            // The live view and sharpness tabulator are both set up for the "DAPI" channel with an
            // empty colour wheel, the same channel the wedge images are taken with.
            SetBFLiveViewTaker(MakeBFLiveViewTaker("DAPI", _brightfieldExposure, ColorWheelColor.Empty));
            SetSharpnessTabulator(MakeSharpnessTabulatorBF("DAPI", ColorWheelColor.Empty));
        }

        /// <summary>
        /// Saves the relevant data to config.
        /// </summary>
        public void SaveToConfig()
        {
            // Only current epi filters with an entry in _wedgeResults are written; a filter that
            // failed in every pass, or came in through UpdateFilters after CalculateWedgeCorrection,
            // keeps its stored wedge.
            foreach (FilterPair filter in _epiFilters.Where(_wedgeResults.ContainsKey))
            {
                SizeD wedge = _wedgeResults[filter];
                EpiFilterWedge.Set(filter.IDString, wedge.ToPointD);
            }
        }

        /// <summary>
        /// Returns a list of strings describing the calculated wedge info.
        /// </summary>
        /// <returns>A list of strings describing the calculated wedge info.</returns>
        public List<string> GetCalculatedWedgeInfoList()
        {
            var wedgeInfo = new List<string>();

            foreach (FilterPair filterPair in _wedgeResults.Keys)
            {
                // Each line is the display name padded to 15 characters, then the X and Y offsets,
                // joined with the same delimiter and number format EpiFilterWedge uses.
                wedgeInfo.Add(string.Join(EpiFilterWedge.NAME_VALUE_DELIMITER, filterPair.DisplayName.PadRight(15), _wedgeResults[filterPair].ToPointD.X.ToString(EpiFilterWedge.VALUE_FORMAT), _wedgeResults[filterPair].ToPointD.Y.ToString(EpiFilterWedge.VALUE_FORMAT)));
            }

            return wedgeInfo;
        }

        /// <summary>
        /// Calculates the suggested wedge correction based on the difference between the filter wedges
        /// and the brightfield tissue image.
        /// <param name="wedgeReporting">Progress reporting.</param>
        /// <param name="saveFolder">Where to save the images.</param>
        /// </summary>
        public void CalculateWedgeCorrection(IProgress<string> wedgeReporting, string saveFolder)
        {
            // Set inside the image callback from the objective's actual magnification, so it is
            // only valid once an image has been taken.
            SizeD micronsPerPixel = default(SizeD);
            var brightfieldPos = new List<PointD_3D> { Scanner.StageInfo.CurrentPosition };

            // If we do several coregistrations and take the median offset, we can get rid of
            // most of the inaccuracies introduced by tissue artifacts, crumpled areas, etc. This
            // means we can keep the coregistration tolerance and max offset parameters looser, and
            // bail out when the coregistration result is too off, rather than wade through
            // complicated fallbacks or heuristics.
            int numCoregistrations = 3;
            var offsetsByFilter = new Dictionary<FilterPair, List<SizeD>>();
            // Results from an earlier run are dropped so a failed run cannot leave stale offsets
            // mixed with new ones.
            _wedgeResults.Clear();

            // Do several collect-coregister loops and take the median of the offsets
            var sb = new StringBuilder();
            // Each pass takes a fresh brightfield reference, so a bad reference image only spoils
            // one of the samples per filter.
            for (int k = 0; k < numCoregistrations; ++k)
            {
                var monoImages = Scanner.TakeBFMonoImages(brightfieldPos, "DAPI", ColorWheelColor.Empty, Rectangle.Empty,
                    1, img =>
                    {
                        // Microns per pixel at the actual magnification of the current objective.
                        var objective = Scanner.ScopeInfo.CurrentObjective;
                        // Get_MPP already divides by the objective's actual magnification. For
                        // example, 0.65 um/px at a nominal 10x is about 0.637 um/px at an actual
                        // 10.2x.
                        micronsPerPixel = Scanner.Get_MPP(objective.Name);

                        ushort[,] brightfieldImg = null;
                        ImageMath.FromNative(ref brightfieldImg, img.Image, img.ImageSize);
                        // The extent is centred on the stage XY position and is image size times
                        // microns per pixel wide, so both images are placed in stage coordinates.
                        RectangleD extent = DataExtensionHelper.RectangleOnCenter(brightfieldPos[0].XY, micronsPerPixel * img.ImageSize);
                        Mango.Tiff.Support.Write(brightfieldImg, Path.Combine(saveFolder, string.Format("Wedge{0}_{1}.tif", k + 1, "DAPI")));

                        return new MonoImageWithExtent<ushort>
                        {
                            Extent = extent,
                            Image = brightfieldImg
                        };
                    });

                // An exception skips the rest of the filters for this pass only. The remaining
                // passes still run, so a filter may end with fewer than three samples or none at
                // all.
                try
                {
                    // Use the first brightfield image as a reference
                    var monoImage = monoImages[0];

                    // Coregister each of the filter images to this brightfield image
                    foreach (FilterPair filter in _epiFilters)
                    {
                        sb.Clear();
                        sb.AppendLine($"Wedge Calculation {k + 1} of ~{numCoregistrations}");
                        sb.AppendLine();
                        sb.AppendLine($"Spot Checking Filter: {filter.DisplayName} ...");
                        wedgeReporting.Report(sb.ToString()); // Report before coregistration in case this becomes a long operation.

                        SizeD offset = CalculateFilterOffset(filter, brightfieldPos, micronsPerPixel, k, monoImage, saveFolder);
                        if (!offsetsByFilter.ContainsKey(filter))
                        {
                            offsetsByFilter[filter] = new List<SizeD>();
                        }
                        offsetsByFilter[filter].Add(offset);
                    }
                }
                catch (Exception ex)
                {
                    Log.TraceError("Wedge correction calculation failed.", ex);
                    NotifyAboutWedgeCorrectionError?.Invoke(new MessageForUserDto("Wedge Correction", "Could not calculate the wedge correction. Consider running the wedge correction wizard again."));
                }
            }
            // Only filters with at least one offset get a result.
            foreach (FilterPair filter in offsetsByFilter.Keys)
            {
                // This takes the median by offset length rather than per axis. With three samples,
                // index 3 / 2 = 1 is the middle one. With two samples, index 1 is the larger one.
                _wedgeResults[filter] = offsetsByFilter[filter].OrderBy(x => x.Distance).ElementAt(offsetsByFilter[filter].Count / 2);
            }
        }

        /// <summary>
        /// Takes an image with the given epi filter and coregisters it to the brightfield image.
        /// </summary>
        private SizeD CalculateFilterOffset(FilterPair filter, List<PointD_3D> positions, SizeD micronsPerPixel, int iteration, MonoImageWithExtent<ushort> brightfieldImage, string saveFolder)
        {
            // Picks the LCTF wavelength nearest 540 as the epi scale for this filter. The meaning
            // of the 10 and 20 arguments is not shown here.
            float epiScale = LegoServiceSlideScannerUtils.LCTFWavelengthNearestTarget(filter, 540f, 10f, 20);
            MonoImageWithExtent<ushort> filterMonoImg = Scanner.TakeBFMonoImagesWithEpiFilter(positions, "DAPI", filter, epiScale, Rectangle.Empty, 1, img =>
            {
                ushort[,] filterImg = null;
                ImageMath.FromNative(ref filterImg, img.Image, img.ImageSize);
                // Uses the same centre and micron scaling as the brightfield image, so the two
                // extents overlap and can be coregistered.
                RectangleD extent = DataExtensionHelper.RectangleOnCenter(positions[0].XY, micronsPerPixel * img.ImageSize);

                // Write individual images. Saving the image to file costs time in each iteration, but it's doable for verification purposes.
                var fluorFilename = FileUtil.ReplaceInvalidPathCharacters(filter.DisplayName, "_");
                // The filter name is cleaned of invalid path characters so it can appear in the
                // file name. The iteration is one-based to match the brightfield file.
                Mango.Tiff.Support.Write(filterImg, Path.Combine(saveFolder, string.Format("Wedge{0}_{1}_{2}.tif", iteration + 1, "DAPI", fluorFilename)));

                // Wrap it up as an image with extent, centered around the stage position.
                var filterMonoImage = new MonoImageWithExtent<ushort>
                {
                    Extent = extent,
                    Image = filterImg
                };
                return filterMonoImage;
            })[0];

            // The _offset_ needed to align the filter image to the tissue image is
            //            offset = filter - brightfield,
            // which corresponds to the negative frame-left/top-relative-to-frame-left/top
            // offset necessary to get the tissue image to coregister with the filter
            // image. A positive offset to wedge means +frame-left/top-relative-to-frame-left/top.
            double resultRad = 0;
            // The rotation is only logged, and only the XY offset is used as the wedge.
            SizeD offset = ImageRegistration.Coregister(brightfieldImage, filterMonoImg, 50, ConfigHelper.AlignmentXYOffsetTolerance, ConfigHelper.CameraRotationBlurPixels, out resultRad);
            Log.TraceDebug("Filter {0}: coregistration rotation = {1}, offset = {2}", filter.DisplayName, resultRad, offset);
            return offset;
        }
    }
}
