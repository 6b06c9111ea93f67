/*
 * Static extension helpers for a slide-scanner data layer. They turn grid position codes into
 * text, compare doubles and sizes within tolerances, and map sample type codes to bit and byte
 * widths. Image helpers reduce RGB arrays to one plane, then filter or resample it while tracking
 * its physical extent in microns. Other helpers save a scan protocol into tiff info and read it
 * back, and find spectral bands and scanner filters by ID, mostly through NameHelpers.NamesMatch
 * rather than plain string equality. Shading correction changes the cube's data in place, and
 * RenderBF runs it before rendering.
 */
using Cyvirel.ImageMath;
using Mango.Data;
using Mango.Tiff;
using Mango.Views;
using Scanner.Acquisition;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using FenteRia;
using Image = System.Drawing.Image;

namespace Scanner.Data
{
    public static partial class DataExtensionHelper
    {
        /// <summary>
        /// Keys 1 to 9 name the nine cells of a 3x3 grid, counting from the bottom-right corner;
        /// AsText falls back to the number itself for any other key.
        /// </summary>
        private static readonly Dictionary<int, string> _LookupString = new Dictionary<int, string>()
        {
            { 1, "Bottom Right"},
            { 2, "Bottom Middle"},
            { 3, "Bottom Left"},
            { 4, "Right"},
            { 5, "Middle"},
            { 6, "Left"},
            { 7, "Top Right"},
            { 8, "Top Middle" },
            { 9, "Top Left"},
        };

        public static String AsText(this int value, bool cap = false)
        {

            string result;
            // A miss returns the plain number, so 12 gives "12" whatever cap is.
            if (_LookupString.TryGetValue(value, out result) == false)
                return value.ToString();

            // cap keeps the stored capitalisation: 7 gives "Top Right" with cap and "top right"
            // without.
            return cap ? result : result.ToLower();
        }

        //Check for shadow null while using this
        public static FilterPair MatchingFilterByID(this FilterPair fp, IEnumerable<FilterPair> filters)
        {
            // Returns null when no filter's ID matches under NamesMatch, so callers must check the
            // result.
            return filters.FirstOrDefault(x => (NameHelpers.NamesMatch(x.IDString, fp.IDString)));
        }

        /// <summary>
        /// Returns excitedFilterID when some band carries it, otherwise the first band's excited
        /// ID; bands must be non-null and non-empty, because First throws on an empty sequence.
        /// </summary>
        public static String GetMatchOrTakeFirst(this IEnumerable<SpectralSegmentBasis> bands, string excitedFilterID)
        {
            if (bands == null)
                throw new ArgumentException();

            // GetBandByExcitedBandID stops at the first null element, so a match placed after a
            // null is not found and the fallback is used.
            if (!string.IsNullOrEmpty(excitedFilterID) && bands.GetBandByExcitedBandID(excitedFilterID) != null)
                return excitedFilterID;

            return bands.First().ExcitedBandIDString();
        }

        /// <summary>
        /// Widens the range outward to multiples of step, then by add more steps on each side. With
        /// range 3.2..7.9, step 2 and add 1: floor(1.6)=1, minus 1 gives 0; ceil(3.95)=4, plus 1
        /// gives 5, so the result is 0..10.
        /// </summary>
        public static FenteRia.Range<double> SnapUpToGrid(this FenteRia.Range<double> range, double step, int add = 0)
        {
            // A negative add would pull the bounds inward, so it is rejected.
            if (add < 0)
                throw new ArgumentException();

            return new FenteRia.Range<double>(
                (Math.Floor(range.Min / step) - add) * step,
                (Math.Ceiling(range.Max / step) + add) * step);
        }

        /// <summary>
        /// Single and UInt32 both report 32 bits; any other type code throws.
        /// </summary>
        public static int BitsPerSample(this TypeCode tc)
        {
            switch (tc)
            {
                case TypeCode.UInt16:
                    return 16;
                case TypeCode.Byte:
                    return 8;
                case TypeCode.Single:
                    return 32;
                case TypeCode.UInt32:
                    return 32;
                default:
                    throw new InvalidDataException("unsupported type");
            }
        }

        /// <summary>
        /// Mirrors BitsPerSample in bytes, with the same four supported type codes.
        /// </summary>
        public static int BytesPerSample(this TypeCode tc)
        {
            switch (tc)
            {
                case TypeCode.UInt16:
                    return 2;
                case TypeCode.Byte:
                    return 1;
                case TypeCode.Single:
                    return 4;
                case TypeCode.UInt32:
                    return 4;
                default:
                    throw new InvalidDataException("unsupported type");
            }
        }

        /// <summary>
        /// Absolute tolerance, inclusive: 1.0 and 1.000005 match at the default 1E-5.
        /// </summary>
        public static bool Matches(this double a, double b, double within = 1E-5)
        {
            return Math.Abs(a - b) <= within;
        }

        public static Rectangle RectangleOnCenter(this Point center, Size size)
        {
            // The location is moved back from the center by half the size so the rectangle sits
            // centered on the point.
            return new Rectangle(center - DrawingUtil.DivideBy(size, 2), size);
        }

        public static RectangleD RectangleOnCenter(this PointD center, SizeD size)
        {
            return new RectangleD(center - size / 2.0, size);
        }

        public static void SaveImageToDisk(string path, byte[,] imgArray)
        {
            Support.Write<byte>(imgArray, path);
        }

        public static void SetScanProtocol(this PelbeTor.PelbeTorInfo tiffInfo, Protocol p)
        {
            // The protocol is kept as a serialized memento string in ScanProfile; GetScanProtocol
            // reverses this.
            tiffInfo.ScanProfile = Mango.Serialization.Serializer.CreateMemento<Protocol>(p);
        }

        public static Protocol GetScanProtocol(this PelbeTor.PelbeTorInfo tiffInfo)
        {
            var restoreValue = tiffInfo.ScanProfile;

            // A blank or whitespace profile means no protocol was stored, and null is returned
            // rather than failing the restore.
            if (String.IsNullOrWhiteSpace(restoreValue))
            {
                return null;
            }

            // RestoreMemento fills an existing instance, so one is built first with an empty name,
            // brightfield mode and null arguments, and the stored string then sets its state.
            var p = new Protocol(String.Empty, EImagingMode.im_Brightfield, null, null);
            Mango.Serialization.Serializer.RestoreMemento(p, restoreValue);
            return p;
        }

        /// <summary>
        /// Keeps the darker of the channels at each pixel; the extent is copied unchanged.
        /// </summary>
        public static MonoImageWithExtent<byte> PixelwiseDarkestPlane(this RgbImageWithExtent rgbImage)
        {
            return new MonoImageWithExtent<byte>()
            {
                Image = PixelwiseDarkestPlane(rgbImage.Image),
                Extent = rgbImage.Extent
            };
        }

        /// <summary>
        /// Same as PixelwiseDarkestPlane, but keeps the median channel value.
        /// </summary>
        public static MonoImageWithExtent<byte> MedianPlane(this RgbImageWithExtent rgbImage)
        {
            return new MonoImageWithExtent<byte>()
            {
                Image = PixelwiseMedianPlane(rgbImage.Image),
                Extent = rgbImage.Extent
            };
        }

        public static MonoImageWithExtent<byte> ApplyGaussianFilter(this MonoImageWithExtent<byte> im, double sigmaMicrons, int kerSize = 11)
        {
            // Only the pixel width is used to convert sigma, so a sigma of 2 µm at 0.5 µm pixels
            // becomes 4 pixels on both axes.
            var pxSz = im.PixelSizeMicrons.Width;
            var sigmaPixels = (float)(sigmaMicrons / pxSz);
            return new MonoImageWithExtent<byte>()
            {
                Image = ApplyGaussianFilter(im.Image, sigmaPixels, kerSize),
                Extent = im.Extent
            };
        }

        /// <summary>
        /// result starts null and is filled through the ref parameter; the three plane helpers
        /// below follow the same pattern.
        /// </summary>
        public static byte[,] PixelwiseDarkestPlane(this byte[,,] rgbImage)
        {
            byte[,] result = null;
            Inspect.DimmestChannel(ref result, rgbImage);
            return result;
        }

        public static byte[,] PixelwiseLightestPlane(this byte[,,] rgbImage)
        {
            byte[,] result = null;
            Inspect.BrightestChannel(ref result, rgbImage);
            return result;
        }

        public static byte[,] PixelwiseMedianPlane(this byte[,,] rgbImage)
        {
            byte[,] result = null;
            Inspect.MedianChannel(ref result, rgbImage);
            return result;
        }

        public static byte[,] ApplyGaussianFilter(this byte[,] image, float sigmaPixels, int kerSize)
        {
            // One 1D kernel of kerSize taps is passed for both rows and columns, giving a
            // separable 2D Gaussian.
            var kernel = Transform.Gaussian1DKernel(sigmaPixels, kerSize);
            byte[,] result = null;
            Transform.ConvolveImageWithKernel(ref result, image, kernel, kernel, null);
            return result;
        }

        /// <summary>
        /// With a non-null refExtract the cube's own data is corrected in place before rendering,
        /// so the caller's cube is changed.
        /// </summary>
        public static byte[,,] RenderBF(this ICube cube, WhiteReferenceExtract refExtract, byte whiteLevel, CubeImageViewSettings vs)
        {
            if (refExtract != null)
                cube.ApplyShadingCorrection(refExtract, whiteLevel);

            return ImageViewUtils.RenderToBgrArray(cube, vs);
        }

        public static void ApplyShadingCorrection(this ICube c, FluorescenceReferenceExtract flExtract)
        {
            // Every channel index is corrected with the same reference array and the compensation
            // level cast to byte.
            for (int i = 0; i < c.Info.NumChannels; ++i)
                ImageProcessingUtils.ApplyShadingCorrectionImpl(c, i, flExtract.Array, (byte)flExtract.ShadingCompensationLevel);
        }

        public static void ApplyShadingCorrection(this ICube c, WhiteReferenceExtract wrExtract, byte whiteLevel)
        {
            // The cast throws for cubes whose data is not byte[,,]; passing img as both target and
            // source writes the normalised values back into the cube.
            var img = (byte[,,])c.Data;
            Combine.NormalizeWithOffset(
                ref img,
                img,
                (byte)ImageProcessingUtils.OffsetForShading(c.Info),
                wrExtract.Array,
                whiteLevel);
        }

        public static PointD RotateCoordinates(this PointD p, double thetaRadians)
        {
            // Computes x' = x·cos + y·sin and y' = y·cos − x·sin, so (1,0) at π/2 becomes (0,−1).
            double sT = Math.Sin(thetaRadians);
            double cT = Math.Cos(thetaRadians);
            return new PointD(p.X * cT + p.Y * sT, p.Y * cT - p.X * sT);
        }

        public static SizeD RotateCoordinates(this SizeD s, double thetaRadians)
        {
            // The size is rotated as a vector, so a component can come out negative.
            return s.ToPointD.RotateCoordinates(thetaRadians).ToSizeD;
        }

        public static bool Matches(this SizeD a, SizeD b, double within = 1E-4)
        {
            // Relative difference against the mean of the two values: widths 100 and 100.005 give
            // about 5E-5, under the default 1E-4. Two zero widths give NaN, which fails the strict
            // comparison below.
            var deltaWidth = 2 * Math.Abs(a.Width - b.Width) / (a.Width + b.Width);
            var deltaHeight = 2 * Math.Abs(a.Height - b.Height) / (a.Height + b.Height);

            return ((deltaWidth < within) && (deltaHeight < within));
        }

        /// <summary>
        /// Lists every unordered triple in input order, n choose 3 arrays in all: 4 items give 4
        /// triples and 10 give 120.
        /// </summary>
        public static List<T[]> AllPickThreeGroups<T>(this IEnumerable<T> collection)
        {

            if (collection == null)
            {
                throw new ArgumentNullException("collection cannot be null");
            }
            // Count enumerates the collection once and ToArray does so again, so the source must
            // be re-enumerable.
            if (collection.Count() < 3)
            {
                throw new ArgumentException("collection requires at least 3 pts");
            }
            var result = new List<T[]>();
            var unpacked = collection.ToArray();
            // The loop bounds leave room for the later indices, keeping ptOne < ptTwo < ptThr, so
            // no triple repeats.
            for (int ptOne = 0; ptOne < unpacked.Length - 2; ++ptOne)
            {
                for (int ptTwo = ptOne + 1; ptTwo < unpacked.Length - 1; ++ptTwo)
                {
                    for (int ptThr = ptTwo + 1; ptThr < unpacked.Length; ++ptThr)
                    {
                        result.Add(new[] { unpacked[ptOne], unpacked[ptTwo], unpacked[ptThr] });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Scores every triple by area, so the cost grows cubically with the number of points.
        /// </summary>
        internal static Triangle<PointD> PickBestTriangle(this IEnumerable<PointD> collection)
        {
            if (collection.Count() < 3)
            {
                throw new ArgumentException("collection requires at least 3 pts");
            }

            Triangle<PointD> bestTriangle = null;
            double maxArea = 0;
            foreach (var aTruple in AllPickThreeGroups(collection).Select(aPt => new Triangle<PointD>(aPt)))
            {
                // The null check takes the first triangle even when every area is 0 (all points
                // collinear); on a tie the earlier triangle is kept.
                if (aTruple.Area > maxArea || bestTriangle == null)
                {
                    bestTriangle = aTruple;
                    maxArea = aTruple.Area;
                }
            }

            return bestTriangle;
        }

        public static MonoImageWithExtent<T> ResampleToPixelScale<T>(this MonoImageWithExtent<T> image, SizeD pixelSizeMicrons)
        {
            T[,] resampled = null;
            // Dispatches on T's type code, because only byte and ushort arrays can be resampled
            // here.
            switch (Type.GetTypeCode(typeof(T)))
            {
                case TypeCode.Byte:
                    {
                        byte[,] ba = null;
                        // The scale factor is old over new pixel width: resampling 0.5 µm pixels
                        // to 1.0 µm gives 0.5, roughly halving each dimension. Height is not used.
                        Extent.ReSample(ref ba, image.Image as byte[,], image.PixelSizeMicrons.Width / pixelSizeMicrons.Width);
                        resampled = ba as T[,];
                        break;
                    }
                case TypeCode.UInt16:
                    {
                        ushort[,] u16 = null;
                        Extent.ReSample(ref u16, image.Image as ushort[,], image.PixelSizeMicrons.Width / pixelSizeMicrons.Width);
                        resampled = u16 as T[,];
                        break;
                    }
                default:
                    throw FenteRia.EnumUtils.UnrecognizedException(Type.GetTypeCode(typeof(T)), "sample must be byte or uint16");
            }
            // The origin is kept and the extent size is recomputed as new pixel size times the
            // resampled array size.
            return new MonoImageWithExtent<T>
            {
                Image = resampled,
                Extent = new RectangleD(image.Extent.Location, pixelSizeMicrons * ArrayUtil.Size(resampled)),
            };
        }

        public static SpectralSegmentBasis GetBandByDisplayName(this IEnumerable<SpectralSegmentBasis> bands, string filterName)
        {
            // Returns null when no band's display name matches.
            return bands.FirstOrDefault(a => NameHelpers.NamesMatch(a.FilterPair.DisplayName, filterName));
        }

        public static string ExcitedBandIDString(this SpectralSegmentRules rule)
        {
            return rule.ExcitedFilterPair.IDString;
        }

        public static bool FilterIDStringsMatch(this SpectralSegmentRules r, string filterIDString)
        {
            return NameHelpers.NamesMatch(r.FilterPair.IDString, filterIDString);
        }

        public static IEnumerable<ExcitedFilterPair> AllExcitedFilters(this FilterPair fp)
        {
            // Yields one ExcitedFilterPair per excitation band index from 0 to count−1, and
            // nothing when the count is 0.
            return Enumerable.Range(0, fp.ExcitationBandCount()).Select(i => new ExcitedFilterPair(fp, i));
        }

        public static IEnumerable<string> AllFilterIDs(this IEnumerable<SpectralSegmentBasis> bands)
        {
            // Distinct filter IDs in order of first appearance; GroupBy uses ordinal string
            // equality, not NamesMatch.
            return bands.GroupBy(a => a.FilterPair.IDString).Select(g => g.Key);
        }

        public static IEnumerable<SpectralSegmentBasis[]> GroupByFilters(this IEnumerable<SpectralSegmentBasis> bands)
        {
            return bands.GroupBy((SpectralSegmentBasis a) => a.FilterPair.IDString).Select(g => g.ToArray());
        }

        /// <summary>
        /// Lazy: each band is rebuilt with the scanner's mounted filter for its excited ID when
        /// enumerated, and the lookup's First throws if the scanner has no such filter.
        /// </summary>
        public static IEnumerable<SpectralSegmentBasis> UsingMountedFilters(this IEnumerable<SpectralSegmentBasis> rules, IVectorizedSlideScanner scanner)
        {
            return rules.Select(r =>
            {
                var electricalFilterPairs = scanner.GetExcitedFilterByID(r.ExcitedBandIDString());

                // Band index 0 is used when the tunable filter is not engaged.
                var tunableIndex = r.TunableFilterEngaged ? r.TuningInfo.BandIndex : 0;

                // The _rules_ need to have the exposure, but the filter needs to come from the scanner.
                return new SpectralSegmentRules(electricalFilterPairs, tunableIndex, r.TunableFilterEngaged).ApplyExposureTime(r.Exposure[0]);
            });
        }

        /// <summary>
        /// ToArray forces the lazy rebuild, so every scanner lookup runs here and the keys are
        /// copied unchanged.
        /// </summary>
        public static Dictionary<string, SpectralSegmentBasis[]> UsingMountedFilters(this Dictionary<string, SpectralSegmentBasis[]> bandTable, IVectorizedSlideScanner scanner)
        {
            var result = new Dictionary<string, SpectralSegmentBasis[]>();
            foreach (var channel in bandTable.Keys)
            {
                result[channel] = bandTable[channel].UsingMountedFilters(scanner).ToArray();
            }
            return result;
        }

        public static void ValidateFilterPairsMatch(this IEnumerable<SpectralSegmentBasis> bands)
        {
            // The first band is the reference; an empty sequence throws from First.
            var idString = bands.First();
            if (bands.Any(a => !a.FilterIDStringsMatch(idString)))
                throw new ArgumentException("all filter pairs must match");
        }

        public static SpectralSegmentBasis GetBandByExcitedBandID(this IEnumerable<SpectralSegmentBasis> bands, string excitedFilterID)
        {
            // TakeWhile stops at the first null, so bands after a null are ignored.
            return bands.TakeWhile(a => a != null).FirstOrDefault(a => NameHelpers.NamesMatch(DataExtensionHelper.ExcitedBandIDString(a), excitedFilterID));
        }

        public static SpectralSegmentBasis GetCorrespondingBand(this IEnumerable<SpectralSegmentBasis> bands, SpectralSegmentBasis targetBand)
        {
            // A band matches only when both its excited band ID and its public name match the
            // target.
            return bands.TakeWhile(a => a != null).Where(a => a.ExcitedBandIDStringsMatch(targetBand)).FirstOrDefault(a => NameHelpers.NamesMatch(a.PublicName, targetBand.PublicName));
        }

        public static ExcitedFilterPair GetExcitedFilterByID(this IVectorizedSlideScanner scanner, string excitedFilterID)
        {
            // Flattens every excitation band of every mounted filter; First throws when none
            // matches.
            return scanner.ScopeInfo.Filters.Select(a => a.AllExcitedFilters()).SelectMany(a => a).First(a => NameHelpers.NamesMatch(a.IDString, excitedFilterID));
        }

        /// <summary>
        /// For MSI, picks the first emission band whose home wavelength reaches the top of the
        /// excitation range. FindIndex gives −1 when none does, which is clamped to 0; non-MSI
        /// always gets 0.
        /// </summary>
        public static int DefaultMsiIndex(this ExcitedFilterPair efp, bool isMsi)
        {
            if (isMsi)
            {
                var maxWavelength = efp.ExcitedWavelengthRange.Max;
                return Math.Max(0, efp.FilterPair.EmissionFilter.Bands.FindIndex(b => b.HomeWavelength >= maxWavelength));
            }
            return 0;
        }

        public static TImageType AdjustPixelScale<TImageType, TArray>(this TImageType image, SizeD pixelSizeMicrons, Point anchorPixel) where TImageType : ImageWithExtent<TArray>, new()
        {
            // The new origin keeps the anchor pixel at the same sample position: if it maps to x =
            // 50 µm with new pixel width 2 µm, anchor column 10 gives a start of x = 30.
            PointD startPoint = image.MapToSample(anchorPixel) - pixelSizeMicrons * new Size(anchorPixel);

            // Pixel data is reused without resampling; only the extent changes.
            var newImg = new TImageType()
            {
                Image = image.Image,
                Extent = new RectangleD(startPoint, pixelSizeMicrons * image.ImageSizePixels)
            };

            return newImg;
        }

        public static SizeD PixelSizeAfterBinning(this IVectorizedSlideScanner scanner, string objectiveName, int binning)
        {
            // Binning scales the pixel size, so 0.25 µm with binning 2 gives 0.5 µm.
            return scanner.Get_MPP(objectiveName) * binning;
        }

        public static SizeD GetUsableFieldSize(this IVectorizedSlideScanner scanner, string objectiveName)
        {
            var mpp = scanner.Get_MPP(objectiveName);
            var patch = scanner.VirtualSensorPatch;

            // Usable field size is the objective's microns per pixel times the virtual sensor
            // patch size in pixels.
            return mpp * patch.Size;
        }
    }
}
