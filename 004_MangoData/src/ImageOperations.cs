using Cyvirel.ImageMath;
using FenteRia;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Mango.Data
{
    public class ImageOperations
    {
        public static ScaledIntegerUnmixFactors GetUnmixFactors(AbstractSpectralLibrary library, ILinearScaleInfo<double> cubeToNormScale, int[] primaryBandIndex, SensorType sType)
        {
            //Transpose here is making columns of the unmix factor matrix the order the stains are in in the library, which is hopefully the same as that for the layers in the cubes.
            float[,] p = Utilities.GetSpectra(library);
            float[,] unmixStainsByLayersMatrix = null;
            Algebra.Transpose(ref unmixStainsByLayersMatrix, p);
            double[,] stainsByLayers = null;
            General.ToDouble(ref stainsByLayers, unmixStainsByLayersMatrix);

            // Only selected elements are scaled, so the selected count must match the number of
            // spectra columns for the checks in the inner overload.
            var unmixableElements = library.Elements.Where(a => a.Selected).Select(a => a.ScalingInfoTable[EPixelUnitType.pu_NormalizedCounts]).ToArray();
            return GetUnmixFactors(stainsByLayers, unmixableElements, cubeToNormScale, primaryBandIndex, sType);
        }

        public static ScaledIntegerUnmixFactors GetUnmixFactors(MotifSpectra library, ILinearScaleInfo<double> cubeToNormScale, int[] primaryBandIndex, SensorType sType)
        {
            double[,] motifInput = library.SpectralMatrix;
            var m = ArrayUtil.Height(motifInput);
            var n = ArrayUtil.Width(motifInput);

            // There is one do-nothing scaler per column, so the spectral matrix values are used as
            // they are.
            var identityScaling = Enumerable.Range(0, n).Select(a => LinearScaleInfoExtensions.NullScalerFor(cubeToNormScale.ScaleFactors)).ToArray();
            return GetUnmixFactors(motifInput, identityScaling, cubeToNormScale, primaryBandIndex, sType);
        }

        //inputArrayByElement: rows are spectra, columns are in same order as unmixablesScaling.
        internal static ScaledIntegerUnmixFactors GetUnmixFactors(double[,] inputArrayByElement, ILinearScaleInfo<double>[] unmixablesScaling, ILinearScaleInfo<double> cubeToNormScale, int[] primaryBandIndex, SensorType sType, byte post = 1)
        {
            //This is analogous to the unmix calculation in spectralcube.dll, see comment below
            int n = ArrayUtil.Width(inputArrayByElement);
            int m = ArrayUtil.Height(inputArrayByElement);
            if (m != n)
                throw new ArgumentException(@"Matrix must be square");

            if (unmixablesScaling.Length != n)
                throw new ArgumentException(@"Result scaling length must match number of columns in unmix matrix");

            if (unmixablesScaling.Any(a => a.ScaleFactors.Length != m))
                throw new ArgumentException(@"Input scaling invalid");

            if (cubeToNormScale.ScaleFactors.Length != m)
                throw new ArgumentException(@"Cube scaling invalid");

            // primaryBandIndex must have n distinct entries, none negative, with the largest equal
            // to m - 1. Because n equals m, this makes it a permutation of 0 to m - 1.
            if (primaryBandIndex.Length != n ||
                primaryBandIndex.GroupBy(a => a).Count() != n ||
                primaryBandIndex.Min() < 0 ||
                primaryBandIndex.Max() != m - 1)
                throw new ArgumentException(@"Primary indices invalid");

            //Unlike spectralcube.dll, we just leave scaling of both things as they are for now.

            //Problems with spectral cube.dll: 
            //1. scaling factors must same for (0,0,0) and the first element in array for spectral matrix.
            //2. element (0,0,0) in output array must be 0
            //That is what the code in unmix in spectral cube.dll does so we always get this reversed solution
            //3. scaling outputs in terms of averaging particular layer rather than element in the spectral cube data.

            double[,] toolMatrix = new double[n, m];

            // Each column of the spectral matrix is offset, scaled per layer and then normalised
            // to unit length. A column that is zero after scaling divides by zero here.
            for (int i = 0; i < unmixablesScaling.Length; i++)
            {
                double magToolMatrixRow = 0.0;
                var scaleInfo = unmixablesScaling[i];
                for (int j = 0; j < m; j++)
                {
                    double cubeLayerMean = inputArrayByElement[j, i] + scaleInfo.Offset;
                    toolMatrix[j, i] = cubeLayerMean * scaleInfo.ScaleFactors[j];
                    magToolMatrixRow += Math.Pow(toolMatrix[j, i], 2);
                }

                double nrmInvTerm = Math.Sqrt(magToolMatrixRow);

                //Normalize toolMatrixRow
                for (int j = 0; j < m; j++)
                {
                    toolMatrix[j, i] = toolMatrix[j, i] / nrmInvTerm;
                }
            }

            double[,] toolMatrixInv = null;
            // A pseudo-inverse is used, though the checks above already require a square matrix.
            Algebra.PInvert(ref toolMatrixInv, toolMatrix);

            List<double> unmixScaling = new List<double>();
            double[,] unmixMatrix = new double[n, m];

            for (int j = 0; j < n; j++)
            {
                // The primary band p is the layer whose input scale and normalised value define
                // the result scale of component j.
                var p = primaryBandIndex[j];

                var toolMatrixRow = toolMatrix[p, j];

                // Sum of the normalised column over its value at the primary band. For example,
                // column values (0.6, 0.8) with p = 1 give 1.4 / 0.8 = 1.75.
                var unmixScaleDefaultDiv = Enumerable.Range(0, m).Sum(a => toolMatrix[a, j]) / toolMatrix[p, j];

                var inputScaleForBand = cubeToNormScale.ScaleFactors[p];
                var unmixScalingDefault = inputScaleForBand / toolMatrixRow;
                unmixScaling.Add(inputScaleForBand * SensorUtilities.SensorWellDepthFactor(sType, post) * unmixScaleDefaultDiv);

                //We will not divide by the mean value in the layer here in Mango - the inputs should already be scaled so we can 
                //use the values directly. In spectral cube the images are scaled so the wavelength means are all 10000.0. But we have 
                //no access to that information here.

                for (int k = 0; k < m; k++)
                {
                    // A row of the inverse is scaled per layer by the cube scale and divided by
                    // the primary band's scale over its column value.
                    unmixMatrix[j, k] = toolMatrixInv[j, k] * cubeToNormScale.ScaleFactors[k] / unmixScalingDefault;
                }
            }

            return new ScaledIntegerUnmixFactors
            {
                InputOffset = cubeToNormScale.Offset,
                ResultScaleFactors = unmixScaling,
                UnmixMatrix = unmixMatrix
            };
        }

        
        public class ScaledIntegerUnmixFactors
        {
            public double InputOffset;
            public List<double> ResultScaleFactors;
            public double[,] UnmixMatrix;
        }


         

        public static SpectralLibraryFromCSL MakeSpectralLibraryForUnmix(AbstractSpectralLibrary library, ICubeInfo info)
        {
            return new SpectralLibraryFromCSL(library.Where(a => a.Selected).Select(a => MakeElementForUnmix(a, info)).ToList());
        }
        
        private static SpectralLibraryElement MakeElementForUnmix(SpectralLibraryElement elem, ICubeInfo info)
        {
            var fixedStain = elem.Stain.MakeStainForUnmix(info);
            return new SpectralLibraryElement(true, fixedStain, false, elem.Marker);
        }

        //this whole suite of code was basically pasted from the cube.dll in spectral cube.
        public static List<IComponentImage> Unmix(ICube cube, AbstractSpectralLibrary library, IUnmixBehaviorRules rules, EPixelUnitType resultUnits)
        {
            LinearScaleInfo<double>[] innerScaling;
            LinearScaleInfo<double> cubeToNormScale;
            rules.GetUnmixScalingInfo(library, cube.Info, resultUnits, out var components, out innerScaling, out cubeToNormScale);

            var errors = rules.GetErrorWeighting(cube.Info);

            // UnmixToCoefficients allocates the result array.
            var unmixResults = (float[,,])null;

            float[,] spectra = Utilities.GetSpectra(library);

            // Only byte, ushort and float cubes can be unmixed.
            switch (Type.GetTypeCode(cube.Info.ElementType))
            {
                case TypeCode.Byte:
                    var doubleCube = cube.Data as byte[,,];
                    Cyvirel.ImageMath.PixelMath.UnmixToCoefficients(ref unmixResults, spectra, doubleCube, innerScaling, cubeToNormScale, errors, rules.AllowNegativeComponents);
                    break;
                case TypeCode.UInt16:
                    var singleCube = cube.Data as ushort[,,];
                    Cyvirel.ImageMath.PixelMath.UnmixToCoefficients(ref unmixResults, spectra, singleCube, innerScaling, cubeToNormScale, errors, rules.AllowNegativeComponents);
                    break;
                case TypeCode.Single:
                    var singleCube2 = cube.Data as float[,,];
                    Cyvirel.ImageMath.PixelMath.UnmixToCoefficients(ref unmixResults, spectra, singleCube2, innerScaling, cubeToNormScale, errors, rules.AllowNegativeComponents);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(@"Unsupported pixel type for unmixing");
            }
            return Utilities.MakeComponentList(unmixResults, rules, cube.Info, library, components, resultUnits);

        }


        public static List<IComponentImage> PseudoUnmix(ICube cube, AbstractSpectralLibrary library, IUnmixBehaviorRules rules, EPixelUnitType resultUnits, BandProperties bandInfo)
        {
            //mimics code in helpers.cs:pseudounmix, however since we can't have multiple stains with same name we already know the
            //stains get put in the right places so do not need the code for getting the indices of the layers.
            LinearScaleInfo<double>[] innerScaling;
            LinearScaleInfo<double> cubeToNormScale;
            rules.GetUnmixScalingInfo(library, cube.Info, resultUnits, out var components, out innerScaling, out cubeToNormScale);

            PixelUnitHelpers.ValidateMeanWeight(components);

            var libraryKeys = bandInfo.BandColorKeys;
            // There must be exactly one band key per library element. Element k is read from the
            // cube layer whose band key matches library key k.
            if (libraryKeys.Count != library.Elements.Length)
            {
                throw new ArgumentException(String.Format(@"Number of band keys {0} does not match number of steins {1}", libraryKeys.Count, library.Elements.Length));
            }

            var cubeBandKeys = ((IMultiBandCubeInfo)cube.Info).BandInfo.BandColorKeys.ToArray();

            if (cubeBandKeys.Length != libraryKeys.Count)
            {
                throw new ArgumentException(string.Format(@"Library was created with {0} bands, but the cube only has {1}", libraryKeys.Count, cubeBandKeys.Length));
            }
            else if (libraryKeys.Except(cubeBandKeys).Any())
            {
                throw new ArgumentException(@"Not all bands in the library data were found in the cube");
            }

            // Maps each library key to the index of its layer in the cube. The checks above ensure
            // every key is found.
            List<int> mapping = libraryKeys.Select(a => ArrayUtil.FindIndex(cubeBandKeys, b => b == a)).ToList();
            //then associate the image layer to the excitation filter index. this is not the same as the correspondence to 
            //bandInfoKeyValuePairs because we only use one filter option out of those multiple objects.

            List<float[,]> results = new List<float[,]>();
            var t2 = Type.GetTypeCode(cube.Info.ElementType);
            int layer = 0;
            foreach (var e in library.Elements)
            {
                float[,] result = null;
                float divisor = 0.0f;
                // Elements are visited in library order, so mapping position and element position
                // stay in step.
                int index = mapping[layer++];
                switch (t2)
                {
                    case TypeCode.Byte:
                        byte[,] temp = null;
                        General.ExtractPlane(ref temp, (byte[,,])(cube.Data), index);
                        General.ToFloat(ref result, temp);
                        // The divisor is the type's full-scale value, used as the clamp ceiling.
                        divisor = 255.0f;
                        break;
                    case TypeCode.UInt16:
                        ushort[,] temp2 = null;
                        General.ExtractPlane(ref temp2, (ushort[,,])(cube.Data), index);
                        General.ToFloat(ref result, temp2);
                        divisor = 65535.0f;
                        break;
                    default:
                        throw EnumUtils.UnrecognizedException(t2, @"Unsupported image element data format");
                }

                double offset = cubeToNormScale.Offset;

                //We can do this here instead of dividing by exposure time because of the identity of element and mean value - 
                //so if the value after adding the offset is (whatever*elementMeanValue), the other conversions don't matter
                //because its divided out.
                float postSubtractScale = ((float)cubeToNormScale.ScaleFactors[index]) / cube.Info.NumChannels;

                // The offset is added with the result clamped to 0 through the type's maximum,
                // which is 255 or 65535.
                if (offset != 0.0)
                {
                    Transform.Add(ref result, result, (float)offset, 0.0f, divisor);
                }

                // Upper clip limit: the largest raw value less the offset, times the scale.
                float totalMax = ((float)(divisor - offset)) * postSubtractScale;

                Transform.Scale(ref result, result, postSubtractScale, 1.0f, 0.0f, totalMax, false); //note that the library is normalized here, but that qualification will not be preserved in the scaling info.
                results.Add(result);
            }

            return Utilities.MakeComponentList(results, rules, cube.Info, library, components, resultUnits);
            //pseudounmix only uses raw pixel data to do everything.
        }


        public static ICube ConvertToODUsingSpectrum(ICube source, SpectralLibraryElement spectrum)
        {
            if (source == null) throw new ArgumentException(@"source has unexpectedly turned up null.", @"source");
            if (spectrum == null) throw new ArgumentException(@"spectrum has unexpectedly turned up null.", @"spectrum");
            
            var s = spectrum.Stain.Signal;
            float[,,] convertedData = null;

            switch (Type.GetTypeCode(source.Info.ElementType))
            {
                case TypeCode.Byte:
                    //can't pass null as a generic type, so just putting in 0
                    PixelMath.ConvertToOd(ref convertedData, source.Data as byte[,,], s.Select(a => (byte)a).ToArray(), (byte)0);
                    break;
                case TypeCode.UInt16:
                    PixelMath.ConvertToOd(ref convertedData, source.Data as ushort[,,], s.Select(a => (ushort)a).ToArray(), (ushort)0);
                    break;
                case TypeCode.Single:
                    PixelMath.ConvertToOd(ref convertedData, source.Data as float[,,], s, 0f);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(@"Unsupported pixel element type for OD conversion");
            }

            var newInfo = MakeOdCubeInfo(source.Info);
            return new Cube(convertedData, newInfo);
        }

        public static ICube ConvertToODUsingWhiteRef(ICube source, WhiteReferenceExtract whiteReference)
        {
            if (source == null) throw new ArgumentException(@"source has unexpectedly turned up null.", @"source");
            if (whiteReference == null) throw new ArgumentException("whiteReference has unexpectedly turned up null.", "whiteReference");
            var typeCode = Type.GetTypeCode(source.Info.ElementType);
            // Only byte cubes are accepted on this path.
            if (typeCode != TypeCode.Byte) throw new ArgumentOutOfRangeException(@"Unsupported pixel element type for OD conversion");

            //The white reference offset handling is very roundabout and probably not ideal. IF this sort of thing becomes needed again, it should be revisited.
            var signalConversion = source.Info.ScalingInfoTable.ConversionToUnits(EPixelUnitType.pu_DarkMeanSubtract);
            float[,,] convertedData = null;
            var aa = source.Data as byte[,,];
            var refData = whiteReference.Array;
            var offsetByte = signalConversion.Offset;
            // The offset from the dark-mean-subtract conversion is passed in, so the conversion
            // works in those units.
            PixelMath.ConvertToOd(ref convertedData, aa, refData, offsetByte);
            
            return new Cube(convertedData, MakeOdCubeInfo(source.Info));
        }
        
        public static bool ValidateODImage(ICube cube)
        {
            // Cubes not in OD always pass. OD cubes must hold floats.
            if (!cube.Info.OD) return true;
            if (Type.GetTypeCode(cube.Info.ElementType) != TypeCode.Single) return false;

            //using OD values that are biggger than 2 or less than -1 means that the tallest peak in your stain has a value greater
            //than 2. for fluorescent stains, I suspect the 'tallest peak' should correspond to the peak in the dapi band. 2 is absurd
            //reflected light regions, but g++ could make them plausible. Later: that is probably a depreciated OD number.
            var od_clip = new Range<float>(-1.0f, 2.0f);
            // True when no pixel exceeds 2. In that case the data is left untouched.
            var aboveOneCondition = !Inspect.AnyPixelsAboveThresh(cube.Data as float[,,], od_clip.Max);
            float[,,] clipped = null;

            if (!aboveOneCondition)
            {
                clipped = cube.Data as float[,,];
                // Clips the cube's own array in place to the range -1 to 2, so the caller's data
                // changes even though the method returns false.
                Transform.Clip(ref clipped, clipped, od_clip.Min, od_clip.Max);
            }
            
            return aboveOneCondition;
        }
        

        public static void BackgroundSubtract(Array image, double background)
        {
            switch (Type.GetTypeCode(image.GetType().GetElementType()))
            {
                case TypeCode.Byte:
                    var im1 = (byte[,])image;
                    // The background is cast to the pixel type, cutting off any fraction, and
                    // results are clamped at 0. The image is changed in place.
                    Cyvirel.ImageMath.Transform.Subtract(ref im1, im1, (byte)background, (byte)0, byte.MaxValue);
                    break;
                case TypeCode.UInt16:
                    var im2 = (ushort[,])image;
                    Cyvirel.ImageMath.Transform.Subtract(ref im2, im2, (ushort)background, (ushort)0, ushort.MaxValue);
                    break;
                case TypeCode.Single:
                    var im3 = (float[,])image;
                    Cyvirel.ImageMath.Transform.Subtract(ref im3, im3, (float)background, 0.0f, float.MaxValue);
                    break;
                default:
                    throw EnumUtils.UnrecognizedException(Type.GetTypeCode(image.GetType().GetElementType()), @"Unsupported pixel type");
            }
        }
        
        public static void BaselineSubtract(ICube cube, SpectralLibraryElement libElement, IUnmixBehaviorRules rules)
        {
            if (cube == null) throw new ArgumentException("Source should not be null", "cube");
            if (libElement == null) throw new ArgumentException("Image can not be null", "libElement");

            // The element is deep-copied and then marked selected, so the caller's element is not
            // changed by the unit check.
            var lib = libElement.DeepCopy();
            var library = new SpectralLibraryFromCSL(new [] {lib});
            library.Elements[0].Selected = true;

            var possibleUnitTypes = new []{EPixelUnitType.pu_NormalizedCounts, EPixelUnitType.pu_DarkMeanSubtract, EPixelUnitType.pu_Raw};
            EPixelUnitType unit;
            
            try
            {   
                // Tries normalized counts, then dark-mean subtracted, then raw, and keeps the
                // first unit the rules accept. First throws when none match, and that exception is
                // rethrown as ArgumentException.
                unit = possibleUnitTypes.First(a => rules.CanUnmixToUnits(library, cube.Info, a, out string reason));
            }
            catch (InvalidOperationException)
            {
                throw new ArgumentException("Could not find a valid unit for baseline subtraction");
            }

            var cubeScaling = cube.Info.ConversionToUnits(unit);
            var stainScaling = libElement.ConversionToUnits(unit);
            var multiplyBy = libElement.Stain.Signal;

            switch (Type.GetTypeCode(cube.Info.ElementType))
            {
                case TypeCode.Byte:
                    var by = cube.Data as byte[,,];
                    PixelMath.BaselineSubtract(ref by, by, multiplyBy, cubeScaling, stainScaling);
                    break;
                case TypeCode.UInt16:
                    var ui = cube.Data as ushort[,,];
                    PixelMath.BaselineSubtract(ref ui, ui, multiplyBy, cubeScaling, stainScaling);
                    break;
                case TypeCode.Single:
                    var si = cube.Data as float[,,];
                    PixelMath.BaselineSubtract(ref si, si, multiplyBy, cubeScaling, stainScaling);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(@"Bad type to baseline subtract on");
            }
        }

        public static SpectralLibraryElement MakeSpectralElement(ICube cube, Region region, string name, string category)
        {
            // THIS FUNCTION IS SPLIT UP SO THE SPECTRUM EXTRACT CODE CAN BE ACCESSED BY OTHER MODULES FOR SIMILAR PURPOSES
            float[] signal = null;
            ExtractMeanSignalFromRegion(cube, region, out signal);
            return MakeElementFromSignal(signal, cube, name, category);
        }
        public static void ExtractMeanSignalFromRegion(ICube cube, Region region, out float[] signal)
        {
            signal = null;
            var bitmask = region.BitMask;
            var rect = region.BoundingRect;
            switch (Type.GetTypeCode(cube.Info.ElementType))
            {
                case TypeCode.Byte:
                    Cyvirel.ImageMath.Inspect.MeanByLayerForRegion(ref signal, cube.Data as byte[,,], bitmask, rect.Location);
                    break;
                case TypeCode.UInt16:
                    Cyvirel.ImageMath.Inspect.MeanByLayerForRegion(ref signal, cube.Data as ushort[,,], bitmask, rect.Location);
                    break;
                case TypeCode.Single:
                    Cyvirel.ImageMath.Inspect.MeanByLayerForRegion(ref signal, cube.Data as float[,,], bitmask, rect.Location);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(@"Bad type for computing mean value by layer for region");
            }
        }
        public static SpectralLibraryElement MakeElementFromSignal(float[] signal, ICube cube, string name, string category)
        {
            var bandInfos = new List<SpectralSegment>();
            int ind = 0;
            foreach (var ew in cube.Info.SpectralSegments)
            {
                // The flat signal is cut into consecutive pieces, one per spectral segment, using
                // each segment's wavelength count. The signal must hold at least the total count.
                var subVec = signal.Skip(ind).Take(ew.Wavelengths.Length).ToArray();
                bandInfos.Add(new SpectralSegment(ew, subVec));
                ind += ew.Wavelengths.Length;
            }

            var stain = new Stain(name, cube.Info.AcquiredTime, cube.Info.ImagingMode, bandInfos, cube.Info.ScalingInfoTable, cube.Info.NativePixelUnits, category);
            return new SpectralLibraryElement(true, stain, false, null);
        }
        
        public static System.Array Resample(ICube cube, ResampleSettings resampleInfo)
        {
            // A factor of 1 returns the cube's own array rather than a copy.
            if (resampleInfo.Factor == 1) return cube.Data;

            var resampleType = resampleInfo.SampleType == SampleType.SmoothBoxcar ? RESAMPLETYPES.DownPyramid : RESAMPLETYPES.DownSample;
            System.Array returnValue = null;
            switch (Type.GetTypeCode(cube.Info.ElementType))
            {
                case TypeCode.Byte:
                    byte[,,] outt = null;
                    Extent.ReSample(ref outt, cube.Data as byte[,,], resampleInfo.Factor, resampleType);
                    returnValue = outt;
                    break;
                case TypeCode.UInt16:
                    ushort[,,] out2 = null;
                    Extent.ReSample(ref out2, cube.Data as ushort[,,], resampleInfo.Factor, resampleType);
                    returnValue = out2;
                    break;
                case TypeCode.Single:
                    float[,,] out3 = null;
                    Extent.ReSample(ref out3, cube.Data as float[,,], resampleInfo.Factor, resampleType);
                    returnValue = out3;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(@"Cannot process input data type");
            }
            // Resampled widths that are not a multiple of 4 are cropped on the right.
            ValidateCubeWidth(ref returnValue);
            return returnValue;
        }

        public static ICube MakeMedianFilteredCube(IEnumerable<ICube> cubes)
        {
            // All cubes are joined along the layer axis first, and the median of every layer
            // becomes a single-plane cube.
            var cube = ConcatenateCubes(cubes);
            System.Array returnValue = null;
            switch (Type.GetTypeCode(cube.Info.ElementType))
            {
                case TypeCode.Byte:
                    byte[,] filteredImageByte = null;
                    NonlinearFilters.MedianOfLayers(ref filteredImageByte, (byte[,,])(cube.Data));
                    byte[,,] filteredCubeByte = null;
                    General.InsertPlane(ref filteredCubeByte, filteredImageByte, 0);
                    returnValue = filteredCubeByte;
                    break;
                case TypeCode.UInt16:
                    ushort[,] filteredImageWord = null;
                    NonlinearFilters.MedianOfLayers(ref filteredImageWord, (ushort[,,])(cube.Data));
                    ushort[,,] filteredCubeWord = null;
                    General.InsertPlane(ref filteredCubeWord, filteredImageWord, 0);
                    returnValue = filteredCubeWord;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(@"Cannot process input data type", string.Format(@"Given {0}", Type.GetTypeCode(cube.Info.ElementType)));
            }
            // The result takes the first cube's info, although its data now has one plane.
            return new Cube(returnValue, cubes.First().Info);
        }

        public static ICube ConcatenateCubes(IEnumerable<ICube> cubes)
        {
            if (cubes == null) return null;
            // An empty sequence throws here from First. A single cube is returned as is.
            if (cubes.Count() < 2) return cubes.First();
            
            var info = cubes.First().Info;
            var spectralSegments = cubes.SelectMany(a => a.Info.SpectralSegments);
            var scaling = new UnitConversionTable();
            
            //add scaling for all unit types that appear in all incoming cubes. Can't just use the 0th array in case they disagree,
            //also the 0th array may not have that unit type.
            foreach (EPixelUnitType unit in Enum.GetValues(typeof(EPixelUnitType)))
            {
                // Only units present in the first cube are carried over, and every other cube must
                // have them too or the lookup fails. The offset is taken from the first cube only.
                if (info.ScalingInfoTable.ConversionToUnits(unit) == null) continue;

                // Scale factors are concatenated in cube order, to match the layer order of the
                // joined data.
                var scaleFactors = cubes.SelectMany(a => a.Info.ScalingInfoTable.ConversionToUnits(unit).ScaleFactors);
                double constTerm = info.ScalingInfoTable.ConversionToUnits(unit).Offset;

                scaling[unit] = new LinearScaleInfo<double>(constTerm,scaleFactors.ToArray());
            }

            Array data = null;
            switch (Type.GetTypeCode(info.ElementType))
            {
                case TypeCode.Byte:
                    var d1 = cubes.Select(a => a.Data as byte[,,]).ToArray();
                    byte[,,] outCube1 = null;
                    General.ConcatenateCubes(ref outCube1, d1);
                    data = outCube1;
                    break;
                case TypeCode.UInt16:
                    var d2 = cubes.Select(a => a.Data as ushort[,,]).ToArray();
                    ushort[,,] outCube2 = null;
                    General.ConcatenateCubes(ref outCube2, d2);
                    data = outCube2;
                    break;
                case TypeCode.Single:
                    var d3 = cubes.Select(a => a.Data as float[,,]).ToArray();
                    float[,,] outCube3 = null;
                    General.ConcatenateCubes(ref outCube3, d3);
                    data = outCube3;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(@"Bad input type to concatenate cubes", string.Format(@"Given {0}", Type.GetTypeCode(info.ElementType)));
            }

            // The layer count is read from the joined data. Image size, OD flag and metadata come
            // from the first cube.
            var cubeInfo = new CubeInfo(info.ImageSize, (uint)ArrayUtil.Layers(data), ResampleSettings.Unity, info.Path, info.Name, info.OD, false,
                     EImageFormat.cft_Cube, info.ImagingMode, info.ElementType, info.NativePixelUnits, scaling, spectralSegments, info.CameraSettings,
                    info.InstrumentConfiguration, info.AcquiredTime, info.ImageID, info.SampleLocation, info.ParentSlideBarCodeText);
            return new Cube(data, cubeInfo);
        }
        
        //This is here because a cube could have width (as given in scaling information) which is not divisible by 4 and since its an int16 that messes up our padding. 
        //So this routine rectifies it
        internal static void ValidateCubeWidth(ref System.Array a)
        {
            if (IsWidthDivisibleBy4(a)) return;
            
            var rect = GetLeftRect(a);
            switch (Type.GetTypeCode(a.GetType().GetElementType()))
            {
                case TypeCode.Byte:
                    var iab = a as byte[,,];
                    Extent.ExtractRegion(ref iab, iab, rect, BORDER.Zero);
                    a = iab;
                    break;
                case TypeCode.UInt16:
                    var iau = a as ushort[,,];
                    Extent.ExtractRegion(ref iau, iau, rect, BORDER.Zero);
                    a = iau;
                    break;
                case TypeCode.Single:
                    var iaf = a as float[,,];
                    Extent.ExtractRegion(ref iaf, iaf, rect, BORDER.Zero);
                    a = iaf;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(@"Can't process given input type as Cube Width");
            }
        }

        private static Rectangle GetLeftRect(Array a)
        {
            int left = 0;
            int top = 0;
            // Rounds the width down to a multiple of 4. For example, a width of 1023 becomes 1020.
            int validWidth = ((ArrayUtil.Width(a) / 4) * 4);

            return new Rectangle(left, top, validWidth, ArrayUtil.Height(a));
        }

        private static bool IsWidthDivisibleBy4(Array a)
        {
            if (a == null) return true;
            return ((ArrayUtil.Width(a) & 3) == 0);      //fyi, for a 32 bit machine this is like mod 4 but faster
        }

        private static CubeInfo MakeOdCubeInfo(ICubeInfo a)
        {
            var newUnit = EPixelUnitType.pu_OpticalDensity;
            // OD output is always float data with scaling rebuilt for the segments.
            var newScaling = SpectralHelpers.UnitScalingForSegments(a.SpectralSegments, newUnit);
            return new CubeInfo(a.ImageSize, a.NumChannels, a.PostSampling, a.Path, a.Name, true, a.MissingMetaData,
                        a.ImageFormat, a.ImagingMode, typeof(float), newUnit, newScaling, a.SpectralSegments, a.CameraSettings,
                        a.InstrumentConfiguration, a.AcquiredTime, a.ImageID, a.SampleLocation, a.ParentSlideBarCodeText);
        }
        
        //estimate wedge under the assumption that the reference band is at the beginning of a row
        public static Dictionary<string, SizeD> EstimateWedgeCorrection(List<string> paths, int referenceBand, out List<string> filterNames)
        {
            var first = Cube.FromIm3(paths[0]);

            var libraryKeys = first.Info.SpectralSegments.Select(a => a.FilterPair.IDString).ToList<string>();

            if (libraryKeys.Count < 2) throw new ArgumentException(@"WEDGE CORRECTION NEEDS CUBES WITH AT LEAST 2 BANDS");

            if (referenceBand < 0 || referenceBand > libraryKeys.Count - 1) throw new ArgumentException(@"CORRECTION BAND IS OUT OF RANGE OF FILES PROVIDED FOR CORRECTION");

            filterNames = first.Info.SpectralSegments.Select(a => a.FilterPair.DisplayName).ToList<string>();

            var minCorrelation = .85; //layers correlate to this level will be adjusted.
            var minExcitationEmissionSeparation = .75; //layers that do not have this good a correlation will not be adjusted.
            
            // There is one list per adjacent band pair, keyed by the lower band's ID, so the last
            // key is left out.
            var mappings = (libraryKeys.Take(libraryKeys.Count - 1).ToList<string>()).ToDictionary(a => a, b => new List<Pair<SizeD,double>>());

            //find band-to-band between files. these files first band may not be the same exposure time as subsequent files. 
            //so we align files before tabulating corresponding estimated band-to-band offsets.
            for (int ii = 0; ii < paths.Count; ii++) 
            {
                Cube tempCube;
                if (ii == 0)
                {
                    tempCube = first;
                }
                else
                {
                    tempCube = Cube.FromIm3(paths[ii]);
                    var filterNames_i = tempCube.Info.SpectralSegments.Select(a => a.FilterPair.IDString).ToList();
                    // Files after the first must list the same filter IDs in the same order,
                    // otherwise pair estimates from different files would mix different band
                    // pairs.
                    if (!(libraryKeys.SequenceEqualSafe(filterNames_i))) throw new ArgumentException(@"Cubes do not have the same set of filters; can't associate wedges as corresponding this way.");
                }
                var estimates = FindWedgeCorrectedBandOffsets(tempCube, libraryKeys);
               for (int i = 0; i < libraryKeys.Count - 1; i++)
               {
                   // Pair estimates whose correlation is below minExcitationEmissionSeparation are
                   // dropped. If every file drops a pair, the pair has no estimate and the method
                   // throws below.
                   if (estimates[i].Second >= minExcitationEmissionSeparation)
                       mappings[libraryKeys[i]].Add(estimates[i]); //otherwise skip it.
               }
                
            }

            var unnumberedWedges = new List<string>();
            var wedgeEstimates = new List<SizeD>();
            //if any of the separations between neighboring bands says these are not well separated and unreliable, we write that out and assign it the size 0 if there is no other useful estimate.
            //then we average the wedge correction estimate per inter-band separation so it is more robust
            for( int i = 0; i < libraryKeys.Count - 1; i++)
            {
                var bandPair = mappings[libraryKeys[i]];

                if (bandPair.Count == 0)
                {
                    unnumberedWedges.Add(filterNames[i] + @" -&gt; " + filterNames[i+1]);
                    wedgeEstimates.Add(SizeD.Empty);
                }
                else
                {
                    // Estimates at or above minCorrelation are averaged when any exist. Otherwise
                    // every estimate kept at or above minExcitationEmissionSeparation is averaged.
                    if (bandPair.Where(a => a.Second >= minCorrelation).Any())
                    {
                        wedgeEstimates.Add(bandPair.Where(a => a.Second >= minCorrelation).Select(a => a.First).MeanSize());
                    }
                    else
                    {
                        wedgeEstimates.Add(bandPair.Select(a => a.First).MeanSize()); //usually we never get here.
                    }
                }
            }

            if (unnumberedWedges.Count > 0) throw new InvalidOperationException(@"These do not have useable wedge estimates:" + String.Join(@",", unnumberedWedges.ToArray()));

            // Band 0 starts at zero shift. Each later band adds the estimate for the pair before
            // it, so band k holds the sum of the first k pair estimates.
            var layerWedges = new List<SizeD> { SizeD.Empty };

            foreach (var x in wedgeEstimates)
                layerWedges.Add(layerWedges.Last() + x);

            //estimated wedges are relative, so we can let the ref band be 0.0 and solve for the rest.
            if (referenceBand != 0)
            {
                // All shifts are re-expressed relative to referenceBand, so that band ends at
                // zero. Differences between bands are unchanged.
                layerWedges = layerWedges.Select(a => a - layerWedges[referenceBand]).ToList();
            }

            return Enumerable.Range(0, libraryKeys.Count).ToDictionary(a => libraryKeys[a], a => layerWedges[a]);
        }
        
        private static List<Pair<SizeD, double>> FindWedgeCorrectedBandOffsets(ICube a, List<string> filterNamesDesired)
        {
            var valuesOut = FindBandOffsets(a);

            // A cube with no wedge table gives its raw band offsets unchanged.
            if (a.Info.WedgeCorrection == null) return valuesOut;

            if (!filterNamesDesired.All(a.Info.WedgeCorrection.ContainsKey))
            {
                throw new ArgumentException(@"Cube contains different exposures than the wedge the user is trying to use it with");
            }

            for (int i = 0; i < valuesOut.Count; i++)
            {
                var d0 = a.Info.WedgeCorrection[filterNamesDesired[i]];
                // Reads index i + 1, so the cube's wedge table must hold every desired filter.
                // valuesOut has one fewer entry than filterNamesDesired.
                var d1 = a.Info.WedgeCorrection[filterNamesDesired[i + 1]];
                
                // The difference of the two stored wedges is added back to the measured pair
                // offset.
                SizeD adjustment = (d1 - d0); //always correcting the higher wavelengths to match the 0th wavelengths, by adding the wedge correction in.
                var adjustedOffset = valuesOut[i].First + adjustment;
                valuesOut[i] = new Pair<SizeD, double>(adjustedOffset, valuesOut[i].Second);
            }

            return valuesOut;
        }

        //Finds band offsets for a single cube. 
        public static List<Pair<SizeD, double>> FindBandOffsets(ICube cube)
        {
            Log.TraceDebug(@"FindBandOffsets: beginning for " + cube.Info.Path);

            //pick a Gaussian kernel to smooth the aligned layers out.
            var kernel = Transform.Gaussian1DKernel(1, 9);

            //compress the bands to a single layer per emission filter then smooth 
            //each layer using this filter to improve registration to subpixel level.
            var layers = CollapseByFilters(cube).Select(a => ConvolveWithGaussian1DKernel(a, kernel)).ToList();
            double tolerance = .0001;
            double initialStep = .2;
            // One offset and correlation per adjacent pair of collapsed layers, so n groups give n
            // - 1 results. Fewer than two groups give an empty list.
            return Enumerable.Range(0, layers.Count - 1).Select(a => FindBestOffset(layers[a], layers[a + 1], tolerance, initialStep)).ToList();
        }
        
        private static float[,] ConvolveWithGaussian1DKernel(float[,] image, float[] kernel)
        {
            float[,] output = null;
            Transform.ConvolveImageWithKernel(ref output, image, kernel, kernel, (float[,])null);
            return output;
        }

        //function to find and match the center positions for successive bands in a multi-emission image whose filter sets have similar spatial - spectral properties as our HW08.
        //it assumes the possible x and y offsets must be at least 0.75 (or some other tunable param) in normalized correlation coefficient. values lower than this do not contribute at all
        //tests were written to ensure we find sufficiently good maximum correlation coefficient and the correct matching location in simple cases.
        public static Pair<SizeD, double> FindBestOffset<T>(T[,] refImage, T[,] offsetImage, double tolerance, double initialStep, bool symmetric = false, SizeD initialOffset = default(SizeD))
        {
            // The optimizer minimises its target, so the correlation is negated here. The
            // correlation is negated again on return.
            double InterpolatorTest(double[] constants)
            {
                return -CorrelationWithOffset(refImage, offsetImage, constants[0], constants[1], symmetric);
            }

            var initialConstants = new double[] { initialOffset.Width, initialOffset.Height };
            
            // The search is capped at 200 evaluations. The result may stop short of the tolerance.
            var simplexResult = NelderMeadSimplex.Optimize(initialConstants, tolerance, 200, InterpolatorTest, initialStep);
            Log.TraceDebug(@"FindBestOffset: NelderMeadSimplex Offset:{0},{1} Correlation: {2} Checks:{3}", simplexResult.Constants[0], simplexResult.Constants[1], -simplexResult.ErrorValue, simplexResult.EvaluationCount);
            return new Pair<SizeD, double>(new SizeD(simplexResult.Constants[0], simplexResult.Constants[1]), -simplexResult.ErrorValue);
        }
        
        public static double CorrelationWithOffset<T>(T[,] refImage, T[,] offsetImage, double xOffset, double yOffset, bool symmetric = false)
        {
            switch (Type.GetTypeCode(typeof(T)))
            {
                case TypeCode.UInt16:
                    return Combine.Correlation((object)refImage as ushort[,], (object)offsetImage as ushort[,], xOffset, yOffset, symmetric);

                case TypeCode.Single:
                    return Combine.Correlation((object)refImage as float[,], (object)offsetImage as float[,], xOffset, yOffset, symmetric);
                default:
                    throw new ArgumentException(String.Format(@"{0} is not a supported type.", Type.GetTypeCode(typeof(T))));
            }
        }

        public static void RemoveWedgeInPlace(ICube c, SizeD[] offsets)
        {
            var layerCounts = c.Info.SpectralSegments.ExposureTimeGroups().Select(a => a.Length).ToArray();

            switch (Type.GetTypeCode(c.Info.ElementType))
            {
                case TypeCode.Byte:
                    var ib = c.Data as byte[,,];
                    int start1 = 0;
                    // start advances by the current group's layer count only after the body runs,
                    // so each group's block of layers is shifted in order.
                    for (int i = 0; i < layerCounts.Length; start1 += layerCounts[i], i++)
                    {
                        // offsets holds one entry per exposure-time group, not per layer, and its
                        // length must be at least the group count. Each group is shifted by the
                        // negated offset; zero offsets are skipped.
                        var offset = offsets[i] * -1;
                        if (offset != SizeD.Empty) Transform.ShiftInPlace(ib, offset.Width, offset.Height, start1, layerCounts[i]);
                    }
                    return;
                case TypeCode.UInt16:
                    var iu = c.Data as ushort[,,];
                    int start2 = 0;
                    for (int i = 0; i < layerCounts.Length; start2 += layerCounts[i], i++)
                    {
                        var offset = offsets[i] * -1;
                        if (offset != SizeD.Empty) Transform.ShiftInPlace(iu, offset.Width, offset.Height, start2, layerCounts[i]);
                    }
                    return;
                    default:
                    throw EnumUtils.UnrecognizedException(Type.GetTypeCode(c.Info.ElementType), @"Cube does not have a valid type");
            }
        }

        public static float[,] RemoveOffset(float[,] image, SizeD offset, int maxOffsetCorrection)
        {
            var kernels = ConstructRemoveOffsetKernel(offset, maxOffsetCorrection);
            float[,] offsetRemoved = null;
            Transform.ConvolveImageWithKernel(ref offsetRemoved, image, kernels.First, kernels.Second, (float[,])null);
            return offsetRemoved;
        }

        //Moves the offset (negative offset, we want to move it towards the center, so you must negate it before using this function to make the correction) subpixel wise return kernels in order of width, height.
        private static Pair<float[], float[]> ConstructRemoveOffsetKernel(SizeD offset, int maxOffsetCorrection)
        {
            List<float[]> offsetKernels = new List<float[]>();
            //in pixels - the size of an offset kernel supported - for us we will not use any kernels wider than 1 pixel, so use (-1,1) => (1,0,0), because the kernel index is pixel_offset+1.

            var allowedOffsetAmounts = new Range<double>(-maxOffsetCorrection, maxOffsetCorrection);

            //in the case of 1 pixel backwards offset, the relevant pixel is already at 0 but the extra pixel to do interpolation is at index 2; 1 pixel forwards offset gives 0,0,1 - or at -1 the point we are translating is at index -1
            //while the interpolated correction is at index 0, so we write a routine for extracting the integer and fractional part of the offset so this can be computed.
            foreach (double val in new[] { offset.Width, offset.Height })
            {
                int kernelCenter;
                // The offset is clamped to plus or minus maxOffsetCorrection and negated. The
                // floor splits it into a whole-pixel kernel index and a fractional weight for the
                // neighbouring tap.
                var top = -1 * allowedOffsetAmounts.Bound(val);
                kernelCenter = (int)Math.Floor(top);
                double frac = top - kernelCenter;
                var rem = 1.0 - frac;

                // The kernel length is 2 * maxOffsetCorrection + 1, so index maxOffsetCorrection
                // is zero shift. A maxOffsetCorrection of 1 gives a 3-tap kernel.
                var thisKernel = new float[2 * maxOffsetCorrection+1];
                thisKernel[maxOffsetCorrection + kernelCenter] = (float) rem;
                // When kernelCenter equals maxOffsetCorrection the next index would fall off the
                // end of the kernel, so only the whole-pixel weight is written.
                if (kernelCenter != maxOffsetCorrection) thisKernel[maxOffsetCorrection + kernelCenter + 1] = (float) frac;

                offsetKernels.Add(thisKernel);
            }

            return new Pair<float[], float[]>(offsetKernels[0], offsetKernels[1]);
        }

        public static List<float[,]> CollapseByFilters(ICube c)
        {
            int layerCounts = 0;
            var layerCountByGroup = c.Info.SpectralSegments.ExposureTimeGroups().Select(a => a.Length).ToArray();

            List<float[,]> collapsedLayers = new List<float[,]>();
            var t = Type.GetTypeCode(c.Info.ElementType);

            // The dark-mean-subtract offset is negated to give the level passed with each sum. The
            // cube must have a pu_DarkMeanSubtract entry in its scaling table.
            var minLevel = -c.Info.ScalingInfoTable[EPixelUnitType.pu_DarkMeanSubtract].Offset;
            for (int i = 0; i < layerCountByGroup.Length; i++)
            {
                var vec = new double[ (int) c.Info.NumChannels];
                // The vector has a 1.0 on each layer of group i, starting at the running layer
                // count. The dot product therefore sums only that group's layers.
                for (int j = 0; j < layerCountByGroup[i]; j++) vec[j + layerCounts] = 1.0;
                float[,] avg = null;
                
                switch (t)
                {
                    case TypeCode.Byte:
                        PixelMath.SpectralDotProduct(ref avg, c.Data as byte[,,], minLevel, vec);
                        break;
                    case TypeCode.UInt16:
                        PixelMath.SpectralDotProduct(ref avg, c.Data as ushort[,,], minLevel, vec);
                        break;
                    default:
                        throw EnumUtils.UnrecognizedException(t, @"Unsupported pixel element type");
                }
                
                collapsedLayers.Add(avg);
                layerCounts += layerCountByGroup[i];
            }
            return collapsedLayers;
        }
    }
}
