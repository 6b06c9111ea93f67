using System;
using System.Linq;
using FenteRia;
using Cyvirel.ImageMath;
using Mango.Data;
using Scanner.Data;
using Scanner.Acquisition;
using Dralaren.Acquisition;
using Scanner.Hardware.Communication;

namespace Scanner.Hardware.Impl
{
	/// <summary>
	/// Base for triggered multi-plane acquisition. It owns the camera settings, ROI and binning
	/// handling, and recovery after dropped or stalled frames.
	/// </summary>
	internal abstract class TakeImagesBase<ScannerType> where ScannerType : VectorizedSlideScanner
	{
		protected readonly ScannerType m_scanner;
		protected readonly IlluminationManager m_illumination;
		protected readonly TriggerManager m_trigger;
		protected readonly ITriggeredImagingSensor m_sensor;
		protected readonly Mango.Data.Objective m_objective;
		protected readonly AcqResolution m_sensorResolution;
		readonly System.Drawing.Rectangle m_sensorRoi;
		protected readonly byte m_resampleBinning;

		protected abstract CameraSettings CameraSettings { get; }
		/// <summary>
		/// The number of sensor attempts comes from configuration.
		/// </summary>
		protected int MaxSensorTries = ConfigHelperBase.ImageSequenceRetryCount;
		protected readonly Scanner.Data.IChromaticFocusHelper m_chromaticFocusHelper;
		readonly bool m_usingSubRegion;


		public TakeImagesBase(
			ScannerType scanner,
			IlluminationManager illum,
			TriggerManager trigger,
			ITriggeredImagingSensor sensor,
			string objectiveName,
			System.Drawing.Rectangle sensorRoi, byte resampleBinning
		) {

			m_illumination = illum;
			m_scanner = scanner;
			m_sensor = sensor;
			m_trigger = trigger;
			m_objective = scanner.ScopeInfo.GetObjectiveByName(objectiveName);
			m_sensorResolution = new AcqResolution(objectiveName, m_objective.NominalMag, 1);
			m_resampleBinning = resampleBinning;
			m_sensorRoi = sensorRoi;
			// A sub-region exists when the ROI-derived sensor extent differs from the full
			// physical patch. This also decides whether resampling runs.
			m_usingSubRegion = (this.SensorExtentWithRoi != m_scanner.PhysicalSensorPatch);

			var imageResolution = m_scanner.Get_MPP(m_objective.Name);
			// Motion precision is set to half the image pixel width at this objective.
			m_scanner.SetXYMotionPrecision(imageResolution.Width/2, m_scanner.XYStageSettleTimeMs);
			m_chromaticFocusHelper = m_scanner.ChromaticFocusHelper;
		}

		protected virtual bool NormalizeBinningResults { get { return false; } }

		protected Mango.Data.CameraSettings CameraSettingsWithResampleBinning
		{
			get
			{
				var cs = this.CameraSettings;
				// The reported binning is the product of camera binning and resample binning. For
				// example, 2 × 2 gives 4.
				return new Mango.Data.CameraSettings(cs.Gain, cs.Offset, cs.Bits, cs.Speed, cs.Binning * m_resampleBinning, cs.ROI, cs.FrameAverageCount);
			}
		}

		/// <summary>
		/// Gets the portion of the sensor that used to compute the raw camera image
		/// </summary>
		protected System.Drawing.Rectangle ImageReadoutExtent
		{
			get
			{
				// An empty ROI means the whole virtual patch is read out.
				return (m_sensorRoi == System.Drawing.Rectangle.Empty) ? m_scanner.VirtualSensorPatch : m_sensorRoi;
			}
		}

		protected System.Drawing.Rectangle SensorExtentWithRoi
		{
			get
			{
				if (m_sensorRoi == System.Drawing.Rectangle.Empty)
					return m_scanner.PhysicalSensorPatch;
				else
				{
					var sensorExtent = ImageReadoutExtent;
					var offset = m_scanner.PhysicalSensorPatch;
					var offs = offset.Location;
					// The ROI is relative to the physical patch, so shifting by the patch origin
					// gives absolute sensor coordinates.
					sensorExtent.Offset(offs);
					return sensorExtent;
				}
			}
		}
		
		/// <summary>
		/// Gets the size of the image data block returned by AcquireFrame().
		/// </summary>
		protected System.Drawing.Size ImageExtentAfterRoiAndResampling
		{
			// For example, a 2048x2048 readout with resample binning 2 gives a 1024x1024 block.
			get { return ImageReadoutExtent.Size.DivideBy(m_resampleBinning); }
		}

		protected Mango.Data.CameraSettings BrightfieldCameraSettings
		{
			get
			{
				// Get offset and analog gain (1X)
				var rs = new Mango.Data.CameraSettings(
					1,										// Hardware image amplification. Don't use analog gain to amplify brightfield images because we want to run the camera under its optimal signal-to-noise conditions.
					0,										// camera offset
					12,										// ADC bits
					ReadoutSpeed.Normal,				// readout speed
					m_sensorResolution.Binning,				// sensor binning
					m_scanner.PhysicalSensorPatch,			// sensor ROI in unbinned sensor coordinates
					1										// averaging factor
				);
				return rs;
			}
		}

		protected Mango.Data.CameraSettings FluorescentCameraSettings
		{
			get
			{
				// Get offset and analog gain (3X)
				var gain = m_scanner.ConfigurationHelper.GainFL;
				return new Mango.Data.CameraSettings(
					gain,                         // camera gain
					0,                          // camera offset -- must be 0 in fluorescence mode
					12,
					ReadoutSpeed.Normal,    // readout speed
					m_sensorResolution.Binning,     // sensor binning
					m_scanner.PhysicalSensorPatch,    // sensor readout region
					1);                          // averaging factor
			}
		}

		protected Mango.Data.CameraSettings ReflectiveCameraSettings
		{
			get
			{
				// Get offset and analog gain (2X)
				var gain = m_scanner.ConfigurationHelper.GainReflective;
				return new Mango.Data.CameraSettings(
					gain,							// camera gain
					0,								// camera offset
					12,
					ReadoutSpeed.Normal,     // readout speed
					m_sensorResolution.Binning,     // sensor binning
					m_scanner.PhysicalSensorPatch,    // sensor readout region
					1                            // averaging factor
				);
			}
		}

		protected FenteRia.SizeD UnbinnedPixelSize
		{
			get
			{
				// get the scaling and origin for the unbinned image. Sensor ROI is in reference to the unbinned pixel coordinates.
				return m_scanner.Get_MPP(m_objective.Name);
			}
		}

		protected ushort DarkOffset
		{
			get
			{
				// Binning, gain and bits are narrowed to bytes for the dark-signal lookup.
				return (ushort)(m_sensor.NominalDarkSignal((byte)(this.CameraSettings.Binning), (byte)this.CameraSettings.Gain, (byte)this.CameraSettings.Bits));
			}
		}
		public Mango.Data.InstrumentConfiguration InstrumentConfiguration { get {
			var unbinnedPixelSize = this.UnbinnedPixelSize;
			// The effective pixel size includes both binnings. For example, 0.25 × 2 × 1 gives
			// 0.5.
			return new Mango.Data.InstrumentConfiguration(m_objective, (float)unbinnedPixelSize.Width * m_resampleBinning * m_sensorResolution.Binning, m_scanner.FLLampType, m_scanner.TunableFilterType, m_scanner.InstrumentType, m_scanner.CameraType);
		} }


		protected XYZStage Stage { get { return (XYZStage)m_scanner.StageInfo; } }


		protected System.Collections.Generic.List<T> AcquirePlanes<T>(int nPlanes, float expMs, Func<ImagePipelineInfo, T> project)
		{
			return AcquirePlanes<ImagePipelineInfo, T>(nPlanes, expMs, project,
				(lpFrame, roi, iPlane, iOffset) => new ImagePipelineInfo(lpFrame, roi, iPlane, iOffset));
		}
			
		protected  System.Collections.Generic.List<T> AcquirePlanes<PipelineInfo, T>(int nPlanes, float initialExpMs, Func<PipelineInfo, T> project, Func<IntPtr, System.Drawing.Size, int, ushort, PipelineInfo> makePipelineInfo)
			where PipelineInfo : ImagePipelineInfo
		{
			var darkOffset = this.DarkOffset;
			// The frame size is the camera ROI divided by camera binning, before any resampling.
			var imageSize = this.CameraSettings.ROI.Size.DivideBy(this.CameraSettings.Binning);
			int i;
			var results = new System.Collections.Generic.List<T>();
			try
			{
				// Starts all planes at once. Frames are then pulled in order, and any sensor
				// failure in this block is classified below.
				m_sensor.AcquireMultipleFrames(initialExpMs, this.CameraSettings, nPlanes);

				for (i = 0; i < nPlanes; i++)
				{
					var image = m_sensor.GetNextFrame();
					// Every frame in this acquisition gets the same dark offset, computed once
					// before starting.
					var info = makePipelineInfo(image, imageSize, i, darkOffset);
					this.ResampleIfRequested(info);
					results.Add(project(info));

					// Raised after the plane has been projected, so a handler sees a completed
					// plane count of i + 1.
					if (PlaneAcquiredEvent != null)
						PlaneAcquiredEvent(i, nPlanes);
				}

				// sanity check: finish the exposure of the last camera frame and, if needed, stop triggering the camera until it's done.
				m_sensor.WaitForLastExposureComplete(500);

				// sanity check that we got all the right triggers, are in the right state, etc.
				ValidateDspSequenceCompleted(0);

				return results;
			}
			catch (ImagingSensorException ex)
			{
				Log.TraceError("Image sensor exception message: {0}, planes collected: {1}.", ex.Message, results.Count);
				var status = new TriggeredAcquisitionState(m_trigger.GetAcquisitionBlock());
				LogAcquisitionState(status);

				// Frames the trigger reported as taken but never delivered to this loop.
				var framesDropped = status.ImageCount - results.Count;
				// If the trigger block is idle, the sequence ran to the end and the camera lost
				// frames. Otherwise the trigger side never finished.
				if (AcquisitionBlockCompleted(status))
					// acquisition sequence completed, camera never got the last frame
					throw new ImagingSensorDroppedFrameException(ex.Message, framesDropped);                                   
				else
					// acquisition sequence is stalled
					throw new AcquisitionSequenceStalledException(ex.Message, framesDropped); 
			}
		}

		void ValidateDspSequenceCompleted(int pendingCameraFrameCount)
		{
			var acqState = m_trigger.GetAcquisitionState();
			if (VectorizedAcquisitionState.Idle != acqState) 
			{
				Log.TraceDebug("DSP sequence has not completed. Waiting for the perimeter to be satisfied...");
				// Polls up to 20 times at 50 ms each, about 1 s in total, before treating the
				// sequence as stalled.
				for (int iTry = 0; iTry < 20; iTry++)                                            
				{
					System.Threading.Thread.Sleep(50);	// adjust this value to change the time to wait for the perimeter to be satisfied
					acqState = m_trigger.GetAcquisitionState();
					if (VectorizedAcquisitionState.Idle == acqState)
					{
						Log.TraceDebug("NOTE: after waiting, the perimeter has been satisfied.");
						break;  // done waiting for the perimeter, continue to other actions
					}
				}
			}

			// now, we should have the final DSP status and be able to compare it with the number of captured images
			if (VectorizedAcquisitionState.Idle != acqState)
			{
				const string message = "The perimeter still remains unsatisfied after waiting. Canceling acquisition routine.";
				Log.TraceError(message);
				var status = new TriggeredAcquisitionState(m_trigger.GetAcquisitionBlock());
				Log.TraceDebug("DSP state: {0} index: {1}", acqState, status.ImageIndex);
				// Cancel before throwing, so the trigger is not left running a sequence nobody is
				// reading.
				m_trigger.CancelAcquisition();	// cancel or abort the DSP routine. 
				throw new AcquisitionSequenceStalledException(message, pendingCameraFrameCount);
			}
		}

		protected bool RecoverFromStalledAcquisitionSequence(int nPendingCameraFrames)
		{
			Log.TraceDebug("Recovering from a stalled vectorized acquisition sequence");
			m_trigger.CancelAcquisition();
			var dspState = m_trigger.GetAcquisitionState();

			Log.TraceDebug("Recovering from stalled vectorized sequence. Camera frames expected: {0}, DSP state: {1}", nPendingCameraFrames, dspState.ToPresentationString());
			// Succeeds only if the trigger is idle after cancelling, and either no frames are
			// pending or draining them succeeds.
			return (VectorizedAcquisitionState.Idle == dspState
				&& ((0 == nPendingCameraFrames) || RecoverAfterDroppedFrame(nPendingCameraFrames)));
		}

		#region Frame dropping diagnostics
		protected bool RecoverAfterDroppedFrame(int nDroppedFrames)
		{
			Log.TraceInformation("Recovering from {0} dropped camera frames.", nDroppedFrames);
			// At this point, it's preferable to start from square one to reset the motion accuracy correctly so
			// that we could continue on the following accquisition. We need to recover the z back to the starting
			// position so that it will not overlap with the beginning locaion. We donot know if the dropped frame is
			// due to the USB bus congestion or anything related to the DSP or the stage, but the motion problem may
			// degrade the next accquisition position and trigger the driver to abort the accquisition early. Therefore,
			// we need to take all these factors into the consideration to recover everything back to the untouched state.
			// In the meantime, we also need to exhaust the triggers being outstanding for sanity check; otherwise, we may
			// run into the trigger errors.

			m_trigger.RequestHardReset();

			Log.TraceInformation("Z scan hard reset complete.");
			m_trigger.ConfigureSingleFrame();

			Log.TraceInformation("Exhaust the outstanding sensor triggers...");
			for (var i = 0; i < nDroppedFrames; i++)
			{
				// A trigger is sent only on even indices, so n dropped frames issue ceil(n/2)
				// triggers. For example, 3 frames issue 2 triggers.
				if (i % 2 == 0)
				{
					m_trigger.TriggerCamera();
				}

				// Every iteration reads one frame whether or not it sent a trigger. A read failure
				// ends the drain early.
				try
				{
					m_sensor.GetNextFrame();
				}
				catch (ImagingSensorException)
				{
					Log.TraceInformation("Exhausted {0} outstanding frames.", i);
					try
					{
						Log.TraceInformation("Resetting camera...");
						m_scanner.ResetSensorAfterTimeoutException();
						Log.TraceInformation("Resetting camera done.");
						// After a successful camera reset, draining stops, because no further
						// frames are expected from that camera state.
						break;
					}
					catch (Exception e)
					{
						Log.TraceInformation("Resetting camera failed: {0}", e.Message);
						// A failed reset means recovery failed. The caller gets false instead of
						// an exception.
						return false;
					}
				}
			}

			Log.TraceInformation("Recovering from nDroppedFrames done.");
			return true;
		}

		private void LogAcquisitionState(TriggeredAcquisitionState status)
		{
			Log.TraceInformation("Acquired {0} frames, next index {1}", status.ImageCount, status.ImageIndex);
			Log.TraceInformation("Acquisition state {0}", status.State);
			Log.TraceInformation("Start: {0}, Step: {1}, Current: {2}", status.ZStartPositionCounts, status.ZStepCounts, status.ZCurrentPositionCounts);
		}

		/// <summary>
		/// Idle means the trigger finished its block.
		/// </summary>
		bool AcquisitionBlockCompleted(TriggeredAcquisitionState acqState)
		{
			return acqState.State == VectorizedAcquisitionState.Idle;
		}
		#endregion

		/// <summary>
		/// Processes an acquired frame. Does nothing by default.
		/// </summary>
		protected virtual void ProcessFrame(IntPtr frame) { }

		/// <summary>
		/// Raised once per acquired plane. First parameter is 0-based plane index,
		/// 2nd parameter is total number of planes in the current acquisition.
		/// This gives the client an option to abort the acquisition loop.
		/// </summary>
		public event System.Action<int,int> PlaneAcquiredEvent = null;


		protected virtual void ResampleIfRequested(ImagePipelineInfo info)
		{
			// A sub-region alone forces this pass, even at binning 1, so the frame memory is
			// repacked to the readout extent.
			if (1 != m_resampleBinning || m_usingSubRegion)
			{
				if (this.NormalizeBinningResults)
					Extent.BinWordInPlace(info.Image, info.ImageSize, this.ImageReadoutExtent, m_resampleBinning);
				else
				{
					Extent.BinWordInPlaceUnnormalized(info.Image, info.ImageSize, this.ImageReadoutExtent, m_resampleBinning);
					// Binning the image relies on uninterrupted memory; if using a subRegion of the sensor, need to resample the image memory first.
					info.DarkOffset = (ushort)(info.DarkOffset * (ushort)(this.m_resampleBinning * this.m_resampleBinning));
				}
				// After resampling, downstream code must use the reduced size, not the camera
				// frame size.
				info.ImageSize = this.ImageReadoutExtent.Size.DivideBy(this.m_resampleBinning);
			}
		}

		protected Mango.Data.UnitConversionTable RawScalingInfo(float[] expTime)
		{
			var nominalDarkOffset = m_sensor.NominalDarkSignal((byte)this.CameraSettings.Binning, (byte)this.CameraSettings.Gain, (byte)this.CameraSettings.Bits);
			// Scales the dark signal the same way as the per-frame dark offset, so the conversion
			// table matches unnormalized binned data.
			float nominalDarkSignal = nominalDarkOffset * this.m_resampleBinning * this.m_resampleBinning;
			return LinearScaleInfoExtensions.MakeUnitConversionTable(this.CameraSettingsWithResampleBinning, expTime, nominalDarkSignal, this.InstrumentConfiguration);
		}

		/// <summary>
		/// Compute the XY coordinate of the upper-left corner of the upper-left pixel in the image
		/// </summary>
		protected FenteRia.PointD_3D ImageOrigin(FenteRia.PointD_3D siteCenter)
		{
			// Half the unbinned patch size shifts the origin from the site center to the patch
			// corner.
			var sensorSizePix = m_scanner.VirtualSensorPatch.Size.DivideBy(2);					// Patch size is in unbinned pixels.  For an offset due to the centering of the image at the origin, need to amke sure the sensor size used is also unbinned.
			// The ROI location is scaled by binning into unbinned pixels, offset by the half
			// patch, then converted to stage units by the unbinned pixel size.
			var origin = siteCenter + (new System.Drawing.Size(m_sensorRoi.Location).MultiplyBy(CameraSettings.Binning) - sensorSizePix) * this.UnbinnedPixelSize;		// m_sensorRoi is given in binned pixel units, so multiply it by the binning to get unbinned coords for transformation to MPP.
	
			return origin;
		}

		protected MultiBandSettingsItem[] MakeMultiBandSettings(System.Collections.Generic.IEnumerable<ExposureExcitedFilterPair> exposuresAndFilters)
		{
			// The first pair is the reference band, so its own Z offset is always 0. An empty
			// sequence makes First throw.
			var refExcitation = System.Linq.Enumerable.First(exposuresAndFilters).ExcitedFilter;
			double refZOffsetInNM = GetChromaticOffset(refExcitation);
			double gain = this.m_scanner.ZCountsPerMicron;
			Range<int> zOffsetRange = new Range<int>(sbyte.MinValue, sbyte.MaxValue);
			return exposuresAndFilters.Select(eaf =>
			{
				var rs = m_scanner.GetLEDBands(eaf.ExcitedFilter).Aggregate(IlluminationSource.None, (bands, lb) => bands | lb.Mask);
				// Only the low six bits of the combined LED masks are kept as the selection.
				var src = (IlluminationSource)((int)rs & 0x3F);
				// Chromatic offset relative to the first band, times ZCountsPerMicron, halved,
				// then clamped to sbyte range [-128, 127] before the cast so it cannot wrap.
				// Example: offset difference 3.0, gain 10 gives 15; a result of 300 is stored as
				// 127.
				var zOffsetCounts = (sbyte)zOffsetRange.Bound((int)((GetChromaticOffset(eaf.ExcitedFilter) - refZOffsetInNM) * gain / 2.0));
				Log.TraceDebug("Band {0}: LED selection {1}, Z offset {2}, exposure {3}ms", eaf.ExcitedFilter.ExcitedBand, src, zOffsetCounts, eaf.ExposureMs);
				// Exposure goes to whole microseconds and the fraction is truncated. For example,
				// 12.3456 ms becomes 12345.
				return new MultiBandSettingsItem { ExposureMicroseconds = (int)(eaf.ExposureMs * 1000), LEDSelectionBits = src, ZOffsetCountsX2 = zOffsetCounts };
			}).ToArray();
		}

		double GetChromaticOffset(Mango.Data.ExcitedFilterPair efp)
		{
			var focusWavelength = m_chromaticFocusHelper.FocusCorrectionWavelength(m_scanner, Mango.Data.EImagingMode.im_Fluorescence, efp.IDString);
			return m_chromaticFocusHelper.ChromaticCorrection(m_objective, focusWavelength);
		}

		protected void SelectLEDBands(Mango.Data.ExcitedFilterPair efp)
		{
			this.m_illumination.SelectFlLampBands(m_scanner.GetLEDBands(efp));
		}
	}
}
