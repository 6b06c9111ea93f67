/*
 * Captures a colour label image by moving the stage to a site, taking one frame under each of
 * three label LEDs and stacking the frames into one raw height×width×3 image with acquisition
 * metadata. AcquireRawImage sets wide-FOV imaging, the LED post-pulse delay and single-frame
 * triggering before the move. AcquireColorPlanes then walks m_sources and m_exposuresMs in step,
 * and MakeColorImage assembles the planes and builds the ColorImageInfo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Lego.Acquisition;
using Lego.Data;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;
using Scanner.Hardware;
using Scanner.Hardware.Impl;
using Plane = Scanner.Acquisition.ImagePipelineDelegate<ushort[,]>;
using LightSource = Scanner.Hardware.Impl.IlluminationManager.LightSource;

namespace Lego.Hardware.Impl
{
	internal partial class TakeRawLabelImage : TakeImagesBase<LegoSlideScanner>
	{
		#region DATA

		/// <summary>
		/// Exposure per plane, indexed in step with m_sources; it is also passed whole into
		/// ColorImageInfo and RawScalingInfo.
		/// </summary>
		private float[] m_exposuresMs;
		private ColorWheelColor[] m_rawWheelColors;
		/// <summary>
		/// This order sets the channel order of the result: plane 0 is red, 1 green, 2 blue.
		/// </summary>
		protected LightSource[] m_sources = {
			LightSource.Label_Red,
			LightSource.Label_Green,
			LightSource.Label_Blue
		};

		#endregion

		#region PROPERTIES

		protected override CameraSettings CameraSettings
		{
			get { return ReflectiveCameraSettings; }
		}

		#endregion

		#region METHODS

		#region -- PUBLIC --
		//also used for label capture

		public ColorImage<ushort> AcquireRawImage(PointD site)
		{
			m_scanner.SetWideFOVImaging();
			ConfigureIllumination();
			m_trigger.ConfigureSingleFrame();
			var sitesd = new PointD_3D(site, 0);

			m_scanner.MoveToXYZ(sitesd);
			return MakeColorImage(AcquireColorPlanes(), sitesd);
		}
		#endregion

		#region -- PROTECTED --

		protected IEnumerable<ushort[,]> AcquireColorPlanes()
		{
			List<ushort[,]> ret = null;
			int i = 0;
			try
			{
				ret = new List<ushort[,]>();
				// The count is fixed at 3, so m_sources and m_exposuresMs must each hold at least
				// three entries.
				for (i = 0; i < 3; i++)
				{
					m_illumination.Source = m_sources[i];
					m_illumination.ExposureMs = m_exposuresMs[i];
					// One plane per LED; the lambda copies the sensor's native buffer into a new
					// managed ushort[,].
					ret.AddRange(AcquirePlanes(1, m_exposuresMs[i], p =>
					{
						ushort[,] r = null;
						Cyvirel.ImageMath.General.FromNative(ref r, p.Image, p.ImageSize);
						return r;
					}));
				}
				return ret;
			}
			finally
			{
				// Runs whether acquisition returned or threw, so the label LEDs are not left on
				// after a failure.
				m_illumination.Source = LightSource.None;
			}
		}

		protected void ConfigureIllumination()
		{
			m_illumination.PostPulseDelayMs = ConfigHelperBase.LabelLEDPostPulseDelayMs;
		}

		#endregion

		#region -- PRIVATE --

		protected ColorImage<ushort> MakeColorImage(IEnumerable<ushort[,]> planes, PointD_3D site)
		{
			// The first plane's size is used for the whole stack; an empty sequence makes First
			// throw InvalidOperationException.
			var lastPlane = planes.First();
			var sz = ArrayUtil.Size(lastPlane);
			var ret = new ushort[sz.Height, sz.Width, 3];
			int i = 0;
			foreach (var p in planes)
			{
				// The index i++ puts planes at channels 0, 1 and 2 in the order they were
				// acquired.
				General.InsertPlane(ref ret, p, i++);
			}

			ResampleSettings rs =
				new ResampleSettings(m_resampleBinning, SampleType.Subsample);

			// The field count 3 matches the three stacked planes.
			var info = new ColorImageInfo(
				m_rawWheelColors,
				m_exposuresMs,
				sz,
				3,  //numfields
				rs,
				string.Empty,
				string.Empty,
				false,
				EImagingMode.im_Unknown,
				typeof(ushort),
				CameraSettings,
				EPixelUnitType.pu_Raw,
				RawScalingInfo(m_exposuresMs),
				InstrumentConfiguration,
				DateTime.Now,
				Guid.NewGuid(),
				site
			);

			var ci = new ColorImage<ushort>
			{
				Image = ret,
				Info = info
			};

			return ci;
		}
		#endregion

		#endregion
	}
}
