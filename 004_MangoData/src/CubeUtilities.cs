/*
 * Provides static helpers that operate on whole cubes. One concatenates several cubes layer-wise
 * into a new cube, merging spectral segments and unit scale factors. One normalises every plane in
 * place against a fluorescence reference. One finds the layer with the highest mean signal over
 * the full image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;


using Cyvirel.ImageMath;
using FenteRia;


namespace Mango.Data
{
    public static class CubeUtilities
    {

        #region Cube Wrapping and Ras/Bottomup transforms

        #endregion Cube Wrapping and Ras/Bottomup transforms

        #region Other
        /// <summary>
        /// Concatenates the cubes.
        /// </summary>
        /// <param name="cubes">The cubes.</param>
        /// <returns></returns>
        public static ICube ConcatenateCubes(IEnumerable<ICube> cubes)
        {
            // A null sequence yields null, and one cube is returned as is; an empty sequence makes
            // First throw.
            if (cubes == null)
                return null;

            if (cubes.Count() < 2)
                return cubes.First();
            
            // The first cube supplies every non-spectral property of the result, such as size,
            // name, mode and element type.
            ICubeInfo firstCubeInfo = cubes.First().Info;

            // Segments are chained in input order, so layer order in the result follows cube
            // order.
            var allSegments = cubes.SelectMany(c => c.Info.SpectralSegments);

            UnitConversionTable allUnits = new UnitConversionTable();

            foreach (EPixelUnitType key in Enum.GetValues(typeof(EPixelUnitType)))
            {
                // A unit is carried over only if the first cube has a conversion for it; scale
                // factors for that unit are then gathered from every cube.
                if (firstCubeInfo.ScalingInfoTable.ConversionToUnits(key) == null)
                    continue;

                // Example: cubes with 3 and 4 layers give a 7-element scale factor array, aligned
                // with the 7 concatenated layers.
                var scaleFactors = cubes.SelectMany((c => c.Info.ScalingInfoTable.ConversionToUnits(key).ScaleFactors));
                // The offset comes from the first cube alone, while scale factors stay per layer.
                var offset = firstCubeInfo.ScalingInfoTable.ConversionToUnits(key).Offset;

                allUnits[key] = new LinearScaleInfo<double>(offset, scaleFactors.ToArray());
            }

            Array catted = null;
            // The first cube's element type selects the typed concatenation; only byte, ushort and
            // float data are handled.
            switch (Type.GetTypeCode(firstCubeInfo.ElementType))
            {
                case TypeCode.Byte:
                    byte[][, ,] bun = cubes.Select(c => c.Data as byte[, ,]).ToArray();
                    byte[, ,] cattedByte = null;
                    General.ConcatenateCubes(ref cattedByte, bun);
                    catted = cattedByte;
                    break;
                case TypeCode.UInt16:
                    ushort[][, ,] short_bun = cubes.Select(c => c.Data as ushort[, ,]).ToArray();
                    ushort[, ,] cattedShort = null;
                    General.ConcatenateCubes(ref cattedShort, short_bun);
                    catted = cattedShort;
                    break;
                case TypeCode.Single:
                    float[][, ,] float_bun = cubes.Select(c => c.Data as float[, ,]).ToArray();
                    float[, ,] cattedFloat = null;
                    General.ConcatenateCubes(ref cattedFloat, float_bun);
                    catted = cattedFloat;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("concatenatedCube data type is invalid", string.Format("The data type is {0}, but must be byte, ushort or float", System.Type.GetTypeCode(firstCubeInfo.ElementType)));
            }

            // The layer count is read back from the concatenated array, and a fresh Guid gives the
            // result its own identity.
            CubeInfo cattedInfo = new CubeInfo(
                                                        firstCubeInfo.ImageSize,
                                                        (uint)ArrayUtil.Layers(catted),
                                                        ResampleSettings .Unity,
                                                        firstCubeInfo.Path,
                                                        firstCubeInfo.Name,
                                                        firstCubeInfo.OD,
                                                        false,
                                                        EImageFormat.cft_Cube,
                                                        firstCubeInfo.ImagingMode,
                                                        firstCubeInfo.ElementType,
                                                        firstCubeInfo.NativePixelUnits,
                                                        allUnits,
                                                        allSegments,
                                                        firstCubeInfo.CameraSettings,
                                                        firstCubeInfo.InstrumentConfiguration,
                                                        firstCubeInfo.AcquiredTime,
                                                        Guid.NewGuid(),
                                                        firstCubeInfo.SampleLocation, firstCubeInfo.ParentSlideBarCodeText);

            return new Cube(catted, cattedInfo);
        }

        /// <summary>
        /// Overwrites cube.Data plane by plane, normalising each channel against the reference
        /// array with a dark offset and the central signal level.
        /// </summary>
        public static void ApplyFluorescenceCompensation(ICube cube, FluorescenceReferenceExtract extract)
        {

            // The central signal level is truncated to a byte for both element types.
            byte center = (byte)extract.CentralSignalLevel;
            // The dark offset is the negated DarkMeanSubtract offset, clamped at zero. Example:
            // offset -12.5 gives 12.5, passed as 12 after the integer cast; offset 5 gives 0.
            double darkCompensation = Math.Max(0.0, -cube.Info.ConversionToUnits(EPixelUnitType.pu_DarkMeanSubtract).Offset);
            for (int i = 0; i < cube.Info.NumChannels; i++)
            {
                // Any element type other than byte takes the ushort branch, whose casts need
                // ushort data.
                if (cube.Info.ElementType == typeof(byte))
                {
                    byte[,] plane = null;
                    // Each plane is extracted, normalised, then written back at the same index i.
                    General.ExtractPlane(ref plane, (byte[, ,])cube.Data, i);
                    Combine.NormalizeWithOffset(ref plane, plane, (byte)darkCompensation, extract.Array, center);
                    byte[, ,] data = (byte[, ,])cube.Data;
                    General.InsertPlane(ref data, plane, i);
                }
                else
                {
                    ushort[,] plane = null;
                    General.ExtractPlane(ref plane, (ushort[, ,])cube.Data, i);
                    Combine.NormalizeWithOffset(ref plane, plane, (ushort)darkCompensation, extract.Array, center);
                    ushort[, ,] data = (ushort[, ,])cube.Data;
                    General.InsertPlane(ref data, plane, i);
                }
            }
        }
		
		/// <summary>
		/// Returns the index of the layer whose mean over all pixels is highest.
		/// </summary>
		public static int FindPeakSignalIndex(ICube c)
		{
			// A mask of 255 everywhere, sized height by width, makes the per-layer mean cover
			// every pixel from the origin.
			byte[,] fullMask = new byte[c.Info.Height, c.Info.Width];
			General.SetAll(ref fullMask, byte.MaxValue);
			float[] vanSignals = null;

			switch(Type.GetTypeCode(c.Info.ElementType))
			{
				case TypeCode.Byte:
					Inspect.MeanByLayerForRegion(ref vanSignals, (byte[,,])c.Data, fullMask, Point.Empty);
					break;
				case TypeCode.UInt16:
					Inspect.MeanByLayerForRegion(ref vanSignals, (ushort[,,])c.Data, fullMask, Point.Empty);
					break;
				case TypeCode.Single:
					Inspect.MeanByLayerForRegion(ref vanSignals, (float[,,])c.Data, fullMask, Point.Empty);
					break;
				default:
					throw EnumUtils.UnrecognizedException(Type.GetTypeCode(c.Info.ElementType), "Van corresponding to nCrate file does not contain recognized type");
			}
			return ArrayUtil.MaxIndex(vanSignals);
		}

        #endregion Other

        #region Fluroescence Utils

        #endregion



    }
}
