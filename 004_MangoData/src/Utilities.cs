using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel;
using Cyvirel.ClassifierData;
using FenteRia;


namespace Mango.Data
{
    public static class Utilities
    {
        public static string UnknownComponentName { get { return "Unknown"; } }

        public static string WholeImageClassName { get { return "Whole Image"; } }

        public static string AllClassesClassName { get { return "All Classes"; } }


        /// <summary>
        /// Values 0 to 9 are class indices in the class map. The values 253 to 255 are reserved
        /// markers and must not collide with real class indices.
        /// </summary>
        public enum EClassIndex : int
        {
            ci_0 = 0,
            ci_1 = 1,
            ci_2 = 2,
            ci_3 = 3,
            ci_4 = 4,
            ci_5 = 5,
            ci_6 = 6,
            ci_7 = 7,
            ci_8 = 8,
            ci_9 = 9,
            ci_allClasses = 253,        // special black/white mask that has all classes marked white
            ci_wholeImage = 254,        // special all white mask that shows entire image is to be processed
            ci_notFound = 255,          // class was not found in classmap
        }

        /// <summary>
        /// The whole-image and all-classes names are checked before the classifier lookup, so they
        /// win even if a class carries the same name. A null result gives ci_notFound.
        /// </summary>
        public static EClassIndex GetIndexOfClass(ClassifyResult classResult, string className)
        {
            EClassIndex classIndex;
            if (classResult == null)
                return EClassIndex.ci_notFound;

            if (NameHelpers.NamesMatch(className, WholeImageClassName))
                return EClassIndex.ci_wholeImage;

            if (NameHelpers.NamesMatch(className, AllClassesClassName))
                return EClassIndex.ci_allClasses;

            try
            {
                // A lookup that throws ArgumentOutOfRangeException becomes ci_notFound. Any other
                // exception from the lookup propagates.
                classIndex = (EClassIndex)classResult.GetClassIndex(className);
            }
            catch (ArgumentOutOfRangeException)
            {
                classIndex = EClassIndex.ci_notFound;
            }
            return classIndex;
        }


        /// <summary>
        ///     Generates a boolean mask that indicates that a pixel matches a class.
        /// </summary>
        /// <param name="van"> A <see cref="SnapshotVan" /> to generate the class mask from. </param>
        /// <param name="mask"> The boolean mask that will hold the class mask. It will be nonsparse. </param>
        /// <param name="className"> The class that the pixels will be compared against </param>
        /// <exception cref="System.ArgumentException"> A <see cref="System.ArgumentException" /> is throw if <paramref name="className" /> doesn't exist. </exception>
        /// <exception cref="Cyvirel.ImageMath.ImageMathException" >  A <see cref="Cyvirel.ImageMath.ImageMathException" /> is thrown in  response to various error conditions internal to Cyvirel.ImageMath. </exception>
        public static void MakeClassMask(this SnapshotVan van, ref byte[,] mask, string className)
        {
            // Missing image data, a missing class name or a missing classification all give a null
            // mask, which is the same result as "whole image".
            if (van == null || !van.HasImageData || String.IsNullOrEmpty(className) || van.GetClassifyResult() == null)
            {
                mask = null;
                return;
            }
            ClassifyResult cr = van.GetClassifyResult();

            Cyvirel.ImageMath.Impl.Util.ValidateOutArray(ref mask, van.Size);
            EClassIndex classIndex = GetIndexOfClass(cr, className);
            switch (classIndex)
            {
                // A null mask here means "no restriction". Callers must treat null as every pixel
                // rather than as no pixels.
                case EClassIndex.ci_wholeImage:
                    mask = null;
                    return;
                case EClassIndex.ci_allClasses:
                    // Every class-map pixel that is not 255 is marked, so all classified pixels
                    // are selected and unclassified pixels are left out.
                    Cyvirel.ImageMath.Select.ExceptPixelValue(ref mask, cr.m_classMap, (byte)255, true, (byte)0);
                    return;
                case EClassIndex.ci_notFound:
                    throw new ArgumentException("Invalid class name");
                default:
                    Cyvirel.ImageMath.Select.PixelValue(ref mask, cr.m_classMap, (byte)classIndex, true, (byte)0);
                    return;
            }
        }

        /// <summary>
        ///     Generates a boolean mask that indicates if a pixel is within the process region, could return null if user didn't select any regions
        /// </summary>
        public static void MakeProcessMask(this SnapshotVan van, ref byte[,] mask)
        {
            // No process regions gives a null mask, meaning the whole image is processed rather
            // than none of it.
            if (van == null || !van.HasImageData|| van.Size == null || van.ProcessRegions == null || van.ProcessRegions.Count < 1)
            {
                mask = null;
                return;
            }

            Cyvirel.ImageMath.Impl.Util.ValidateOutArray(ref mask, van.Size);
            // Cleared first because ValidateOutArray may hand back a reused array still holding
            // old data. Regions are then drawn onto a zero background.
            Cyvirel.ImageMath.General.Clear(ref mask);

            byte background = 0;
            foreach (ProcessRegion r in van.ProcessRegionsAsROI)
            {
                Cyvirel.ImageMath.Insert.RegionToBackground(ref mask, r.Region.BitMask, r.Region.Origin, background);
            }
        }


        /// <summary>
        ///     Generates a boolean mask that indicates if a pixel is within the bounds of the membership function of the classification that is relevant to the processing (i.e. in population limits, selected class) and
        ///     provided region of interest. Serves as a "processing or not processing" map.
        /// </summary>
        /// <param name="van"> A <see cref="SnapshotVan" /> containing the membership function and class data to generate the mask from. </param>
        /// <param name="activeMask">
        ///     The boolean mask that will be generated from membership function and class data. It will be non-sparse.
        /// </param>
        /// <param name="processMask">
        ///     The boolean mask that indicates if we are processing a pixel at that coordinate
        /// </param>
        /// <exception cref="Cyvirel.ImageMath.ImageMathException"> A <see cref="Cyvirel.ImageMath.ImageMathException" /> is thrown in response to various error conditions internal to Cyvirel.ImageMath. </exception>
        public static void MakeActiveMask(ref byte[,] activeMask, SnapshotVan van, string className)
        {
            byte[,] processMask = null;
            MakeProcessMask(van, ref processMask);
            MakeActiveMask(ref activeMask, processMask, van, className);
        }

        /// <summary>
        /// The class mask and the process mask are combined. If either is null, the other is used
        /// alone. If both are null, the result stays null, meaning the whole image.
        /// </summary>
        public static void MakeActiveMask(ref byte[,] activeMask, byte[,] processMask, SnapshotVan van, string className)
        {
            MakeClassMask(van, ref activeMask, className);
            if (activeMask == null)
            {
                if (processMask != null)
                {
                    // The process mask array itself is shared, not copied, so later writes to
                    // activeMask also change processMask.
                    activeMask = processMask;
                }
            }
            else if (activeMask != null && processMask != null)
            {
                Cyvirel.ImageMath.Combine.MaskImage(ref activeMask, activeMask, processMask);
            }
        }

        /// <summary>
        ///     Scales and thresholds a floating point image such that processed results can save a uint16 image that display correctly. Scales up the image actually to use the full integer range to make intensities
        ///     easier to distinguish in Mango/other image viewing apps.
        /// </summary>
        /// <param name="scaledPlane"> The integer image that will be generated from and floating point and threshold data. </param>
        /// <param name="floatIm"> The image data </param>
        /// <param name="autoScale"> Indicates if we should automatically scaled the data between 0-1 using population limits </param>
        /// <param name="fullScale"> Indicates the value to map to saturation in the output data if we are not autoscaling. Typically 1 for unmixed and OD images. </param>
        /// <param name="threshold"> The threshold in intensity that will serve as the cutoff for inclusion/exclusion. </param>
        /// <exception cref="Cyvirel.ImageMath.ImageMathException"> A <see cref="Cyvirel.ImageMath.ImageMathException" /> is thrown in response to various error conditions internal to Cyvirel.ImageMath. </exception>
        /// <returns> the scaled threshold value </returns>
        public static ushort[] ScaleDataAndThreshold(ref ushort[,] scaledPlane, float[,] floatIm, bool autoScale, float fullScale, float[] threshold)
        {
            // Output is stretched into 0..16000. Thresholds come back in those same output units.
            float[] popLimits = new float[2];
            ushort outLimitOne = 0;     //range (0, 16000l)
            ushort outLimitTwo = 16000;

            double[] scaledThreshold = null;
            var normalizedRange = new FenteRia.Range<double>(0, 1);

            if (autoScale)
            {
                Cyvirel.ImageMath.Inspect.PopulationLimits(ref popLimits, floatIm, 0f, 0.9999f);
                // A flat image would give a zero-width input range, so the upper limit is widened
                // by 1 to keep the stretch defined.
                if (popLimits[0] == popLimits[1])
                    popLimits[1] = popLimits[0] + 1;

                // With autoscaling, thresholds are taken as already normalised to 0..1. They are
                // not rescaled by the population limits.
                scaledThreshold = threshold.Select(a => (double)a).ToArray();
            }
            else
            {
                popLimits[0] = 0;
                popLimits[1] = fullScale;
                if (popLimits[1] == 0)
                    throw new ArgumentException("Full scale must be greater than 0.");

                // For example, with fullScale 2, a threshold of 0.5 maps to 0.25 and then to 4000
                // in the output.
                scaledThreshold = threshold.Select(a => (double)(a - popLimits[0]) / (popLimits[1] - popLimits[0])).ToArray();
            }

            Cyvirel.ImageMath.Transform.StretchDouble(ref scaledPlane, floatIm, outLimitOne, outLimitTwo, popLimits[0], popLimits[1], false);
            // Thresholds are clamped to 0..1 before mapping, so the returned values never leave
            // 0..16000.
            scaledThreshold.Transform<double>(a => normalizedRange.Bound(a));
            return scaledThreshold.Select(a => (ushort)(outLimitOne + System.Math.Round((outLimitTwo - outLimitOne) * a, 0))).ToArray();
        }


        // get only the spectra from library elements that are Selected, also filters out mixtures
        public static float[,] GetSpectra(AbstractSpectralLibrary library)
        {
            // Only selected elements are used, with mixtures broken into their individual stains.
            // Each signal is cloned so the result does not share arrays with the library.
            return (library.Where(a => a.Selected).Select(a => a.Stain).ToIndividualStains().Select(a => a.Signal.Clone() as float[]).ToArray().ToRegular());
        }


        /// <summary>
        ///     Creates a list of component objects from a numeric array and a set of component names.  The array plus name lists must be the same size and in the same order to produce valid results.
        /// </summary>
        /// <param name="componentArray"> The image array with component data in the z layer </param>
        /// <param name="unmixBehaviorRules"> The UnmixBehaviorRules that relate image units to component stain units. NOTE: If you are using the SimpleRules you should still use VAN Image to extract this argument but bypass all output and generate a SimpleRules from its output </param>
        /// <param name="cubeInfo"> The CubeInfo that should be using this component array. </param>
        /// <param name="library"> The AbstractSpectralLibrary we should draw components from, it must match the component array in size and order </param>
        /// <param name="fromUnit"> The unit in the component image array </param>
        /// <param name="toUnit"> The unit the component images are converted to </param>
        internal static List<IComponentImage> MakeComponentList(float[,,] componentArray, IUnmixBehaviorRules unmixBehaviorRules, ICubeInfo cubeInfo, AbstractSpectralLibrary library, EPixelUnitType fromUnit, EPixelUnitType toUnit)
        {
            List<IComponentImage> componentList = new List<IComponentImage>();

            SpectralLibraryElement[] libraryElementArray = library.Where(lt => lt.Selected).ToArray();

            // The count of individual stains for each selected element. That many consecutive
            // z-planes are summed into that element's component image.
            int[] groupPlaneCount = libraryElementArray.Select(pt => pt.Stain).IndividualStainCount();
            float[,] groupPlane;
            // planeOffset advances across all elements, so the order of the z-planes must match
            // the order of the selected elements and their stains.
            int planeOffset = 0;

            List<EPixelUnitType> units = GetValidUnits(toUnit, cubeInfo);

            for (int libraryIndex = 0; libraryIndex < libraryElementArray.Length; libraryIndex++)
            {
                groupPlane = null;
                //sum up planes to create a component image
                for (int plane = 0; plane < groupPlaneCount[libraryIndex]; plane++)
                {
                    float[,] planeHolder = null;
                    Cyvirel.ImageMath.General.ExtractPlane(ref planeHolder, componentArray, (planeOffset++));
                    if (plane == 0)
                    {
                        groupPlane = planeHolder;
                        // Adding zero with bounds 0..MaxValue clamps the first plane in place.
                        // Negative pixels become zero before later planes are added.
                        Cyvirel.ImageMath.Transform.Add(ref groupPlane, groupPlane, 0f, 0f, float.MaxValue); //Sets out of bounds pixels to zero
                    }
                    else
                    {
                        Cyvirel.ImageMath.Combine.Add(ref groupPlane, groupPlane, planeHolder, 0f, float.MaxValue);//Sets out of bounds pixels to zero
                    }
                }

                UnitConversionTable unitConversionTable = unmixBehaviorRules.GetUnitConversionTable(libraryElementArray[libraryIndex], cubeInfo, fromUnit, toUnit, units);


                //if we didn't already do a simple unit conversion need to convert here.
                if (fromUnit != toUnit)
                {
                    // Only the first scale factor is applied here, and any offset is ignored,
                    // unlike the List overload.
                    double toUnitScaleFactor = unitConversionTable.ConversionToUnits(fromUnit).ScaleFactors[0];
                    Cyvirel.ImageMath.Transform.Scale(ref groupPlane, groupPlane, 1f, (float)toUnitScaleFactor, float.NegativeInfinity, float.PositiveInfinity, false);
                }

                componentList.Add(new ComponentImage(groupPlane, libraryElementArray[libraryIndex], toUnit, unitConversionTable));
            }

            return componentList;
        }

        /// <summary>
        /// This overload walks every library element, not just the selected ones. componentArray
        /// must hold one image per element in library order, or the indexing fails.
        /// </summary>
        internal static List<IComponentImage> MakeComponentList(List<float[,]> componentArray, IUnmixBehaviorRules unmixBehaviorRules, ICubeInfo cubeInfo, AbstractSpectralLibrary library, EPixelUnitType fromUnit, EPixelUnitType toUnit)
        {
            List<IComponentImage> componentList = new List<IComponentImage>();

            int libraryIndex = 0;

            //Gets valid units to convert to should be cube info
            List<EPixelUnitType> units = GetValidUnits(toUnit, cubeInfo);
            double unitToOffset;
            double unitToScale;

            foreach (SpectralLibraryElement element in library)
            {
                float[,] componentImage = componentArray[libraryIndex];

                UnitConversionTable unitConversionTable = unmixBehaviorRules.GetUnitConversionTable(element, cubeInfo, fromUnit, toUnit, units);
                //if we didn't already do a simple unit conversion need to convert here.
                if (fromUnit != toUnit)
                {
                    // The offset is subtracted before the scale is applied. Swapping these steps
                    // would scale the offset too.
                    unitToOffset = unitConversionTable.ConversionToUnits(fromUnit).Offset;
                    if (unitToOffset != 0.0)
                        Cyvirel.ImageMath.Transform.Subtract(ref componentImage, componentImage, (float)unitToOffset, float.NegativeInfinity, float.PositiveInfinity);

                    unitToScale = unitConversionTable.ConversionToUnits(fromUnit).ScaleFactors[0];
                    if (unitToScale != 1.0)
                        Cyvirel.ImageMath.Transform.Scale(ref componentImage, componentImage, 1f, (float)unitToScale, float.NegativeInfinity, float.PositiveInfinity, false);
                }
                
                componentList.Add(new ComponentImage(componentImage, element, toUnit, unitConversionTable));
                libraryIndex++;
            }

            return componentList;
        }

        /// <summary>
        /// Returns the unit types that this image can have.
        /// </summary>
        /// <param name="unitType"></param>
        /// <param name="cubeInfo"> Either the spectral stack _IC.txt metadata file, or the unmixed image generated from this stack. </param>
        /// <returns></returns>
        private static List<EPixelUnitType> GetValidUnits(EPixelUnitType unitType, ICubeInfo cubeInfo)
        {
            // OD images allow only the two optical density units, whatever the image format.
            if (cubeInfo.OD)//OD isn't one of the exported Export Image Types as OD is available everywhere.
            {
                return new List<EPixelUnitType> { EPixelUnitType.pu_OpticalDensity, EPixelUnitType.pu_OpticalDensityPeak };
            }
            switch (cubeInfo.ImageFormat)
            {
                case EImageFormat.cft_Cube:
                case EImageFormat.cft_MultiBand:
                    return new List<EPixelUnitType> { EPixelUnitType.pu_Raw, EPixelUnitType.pu_DarkMeanSubtract, EPixelUnitType.pu_NormalizedCounts,
                                                      EPixelUnitType.pu_Total,  EPixelUnitType.pu_DarkMeanSubtractTotal, EPixelUnitType.pu_NormalizedCountsTotal,
                                                      EPixelUnitType.pu_Peak,   EPixelUnitType.pu_DarkMeanSubtractPeak,  EPixelUnitType.pu_NormalizedCountsPeak };
                case EImageFormat.cft_RGB:
                    return new List<EPixelUnitType> { EPixelUnitType.pu_Raw, EPixelUnitType.pu_Total};
                case EImageFormat.cft_Monochrome:
                default:
                    return new List<EPixelUnitType> { EPixelUnitType.pu_Raw };
            }
        }


        #region Scan Property helpers

        public static float[,] GetComponent(this SnapshotVan van, string componentName)
        {
            if (van == null || van.GetComponents() == null)
            {
                return null;
            }
            if (!van.ContainsComponent(componentName))
            {
                throw new ArgumentException(string.Format("This SnapshotVan does not contain a component named {0}.", componentName));
            }

            int componentIndex = van.GetComponentIndex(componentName);

            return van.GetComponents()[componentIndex].Image;
        }

        public static int GetComponentIndex(this SnapshotVan van, string componentName)
        {
            // Returns -1 when no component matches. GetComponent guards against this by checking
            // ContainsComponent first.
            return van.GetComponents().ToList().FindIndex(a => a.Name.NamesMatch(componentName));
        }

        public static bool ContainsComponent(this SnapshotVan van, string componentName)
        {
            if (van == null || van.GetComponents() == null)
            {
                return false;
            }

            // Names are compared ignoring case, with the invariant culture.
            return van.GetComponents().Select(a => a.Name).Contains(componentName, NameComparer);
        }


        public static bool ContainsClass(this SnapshotVan van, string className)
        {
            if (van == null || van.GetClassifyResult() == null)
            {
                return false;
            }

            return van.GetClassifyResult().GetClassNames().Contains(className, NameComparer);
        }

        #region pixel count helpers
        public static int GetProcessPixelCount(this SnapshotVan van)
        {
            if (van == null)
            {
                return 0;
            }
            byte[,] mask = null;
            van.MakeProcessMask(ref mask);

            if (mask != null)
                return Cyvirel.ImageMath.Inspect.PixelsAboveThresh(mask, 0);

            // A null process mask means the whole image, so the count is the full image area.
            return FenteRia.DrawingUtil.Area(van.Size);

        }

        public static int GetClassPixelCount(this SnapshotVan van, string className)
        {
            byte[,] mask = null;
            van.MakeClassMask(ref mask, className);
            if (mask != null)
                return Cyvirel.ImageMath.Inspect.PixelsAboveThresh(mask, 0);
            // A null class mask covers both missing data and the whole-image class. The whole-image
            // class counts the full image area; missing data counts as 0 pixels. Unknown names
            // throw from MakeClassMask.
            if (van != null && van.HasImageData && !String.IsNullOrEmpty(className) && GetIndexOfClass(van.GetClassifyResult(), className) == EClassIndex.ci_wholeImage)
                return FenteRia.DrawingUtil.Area(van.Size);
            return 0;
        }
        #endregion

        public static IEqualityComparer<string> NameComparer { get { return StringComparer.InvariantCultureIgnoreCase; } }
        #endregion
    }
}
