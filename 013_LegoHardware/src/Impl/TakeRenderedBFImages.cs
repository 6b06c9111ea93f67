/*
 * Acquires brightfield cubes one site at a time through the TakeBFCubes base and renders each cube
 * to 8-bit RGB with the scanner's brightfield reference store. AcquireRgb returns the rendered
 * arrays. AcquireRgbFields copies each rendering into a flat buffer, taken from an optional pool,
 * and wraps it as a field. The constructor derives the basis from the scanner, objective name and
 * filter set. ToList forces every site to be acquired immediately, and results follow the order of
 * sites.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Mango.Data;
using Scanner.Data;
using Dralaren.Acquisition;
using FenteRia;
using Lego.Data;
using static Lego.Data.BFCompensation;
using Scanner.Hardware.Impl;
using ExtentD = FenteRia.PointD_3D;
using ImageType = PelbeTor.Field;

namespace Lego.Hardware.Impl
{
	internal class TakeRenderedBFImages : TakeBFCubes
	{
		#region CONSTANTS
		private const byte SENSOR_BINNING = 1;
		#endregion

		#region DATA
		private readonly ColorFilterSet m_takingFilter;
		#endregion

		#region CONSTRUCTION
		public TakeRenderedBFImages(LegoSlideScanner scanner, IlluminationManager illum,
			TriggerManager trigger, ITriggeredImagingSensor sensor, AcqResolution res, VectorizedTunableFilter tunableFilter,
			ColorFilterSet tfSet, Rectangle sensorRoi)
			: base(scanner, illum, trigger, sensor, res, tunableFilter,
				DataUtilities.GetBasis(scanner, res.ObjectiveName, tfSet), true, 
				false, sensorRoi)
		{
			m_takingFilter = tfSet;
		}

		/// <summary>
		/// Exposes the protected CameraSettings to other types in the assembly.
		/// </summary>
		internal CameraSettings GetCameraSettings()
		{
			return CameraSettings;
		}
		#endregion

		#region METHODS
		#region -- PUBLIC --
		public List<byte[, ,]> AcquireRgb(List<ExtentD> sites)
		{
			return
				sites.Select(s =>
				{
					byte[, ,] ret = null;
					Log.TraceDebug("Acquiring BF RGB image at {0}", s.XY);

					// Wraps the single site in a list, so First returns its only cube.
					var cube = Acquire(new List<ExtentD> {s}).First();

					Log.TraceDebug("Rendering RGB pipeline");
					// ret starts as null and is filled by RenderColorImage through the ref
					// parameter.
					m_scanner.BrightfieldReferenceStore.RenderColorImage(cube, ref ret, 240);

					Log.TraceDebug("Done rendering RGB pipeline");
					return ret;
				}).
				ToList();
		}

		public List<ImageType> AcquireRgbFields(List<ExtentD> sites, IArrayPool<byte> pool)
		{
			return
				sites.Select(s =>
				{

					Log.TraceDebug("Acquiring BF RGB image at {0}", s.XY);

					var cube = Acquire(new List<ExtentD> { s }).First();

					Log.TraceDebug("Rendering RGB pipeline");
					byte[, ,] rgb = null;

					m_scanner.BrightfieldReferenceStore.RenderColorImage(cube, ref rgb, 240);

					Log.TraceDebug("Done rendering RGB pipeline");

					var size = new Rectangle(Point.Empty, cube.Info.ImageSize);
					// Three bytes per pixel: a 100×50 image gives 15000 bytes. BlockCopy reads
					// that many bytes from rgb.
					var bufSz = DrawingUtil.Area(size.Size) * 3;  //times 3 cause RGB

					// Without a pool, a fresh array is used; the same pool is handed to the field
					// below.
					var buf = pool == null ? new byte[bufSz] : pool.Alloc(bufSz);

					Buffer.BlockCopy(rgb, 0, buf, 0, bufSz);

					Log.TraceDebug("Exiting thread for {0}");

					// The same rectangle is passed as both extents, with 3 channels of byte data.
					return new ImageType(buf, size, size, 3, 1, TypeCode.Byte, pool);
				}).
				ToList();
		}
		#endregion
		#region -- PRIVATE --
		#endregion
		#endregion
	}
}
