/*
 * Streams a strip of frames while the X stage moves continuously, with Z interpolated from an
 * optional X/Z table. The velocity is capped so that consecutive frames overlap by
 * FrameOverlapFactor. The frame count comes from an accelerate–cruise–decelerate motion profile.
 * AcquireAndProjectStrip sets three fields — sample origin, tile extent and position helper —
 * before AcquirePlanes runs. MakeStripInfo reads them to place each frame, using the X position at
 * which that frame was triggered, so it is only valid while a strip acquisition is in progress.
 * Cleanup cancels the trigger, flushes pending moves, restores the X servo and waits for the stage
 * to stop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;
using Scanner.Acquisition;

namespace Scanner.Hardware.Impl
{
    internal abstract class TakeImageStrip<ScannerType> : TakeImagesBase<ScannerType>
        where ScannerType : VectorizedSlideScanner
    {
        /// <summary>
        /// Fraction of frame width shared by neighbouring frames; it lowers the allowed velocity by
        /// that fraction.
        /// </summary>
        protected double FrameOverlapFactor = 0.05; // 5%

        internal TakeImageStrip(ScannerType scanner,
                                IlluminationManager illum,
                                TriggerManager trigger,
                                ITriggeredImagingSensor sensor,
                                string objectiveName,
                                Rectangle sensorROI,
                                byte binning)
            : base(scanner, illum, trigger, sensor, objectiveName, sensorROI, binning)
        {
        }


        /// <summary>
        /// Converts the configured delay from µs to ms, then expresses it in frame periods. For
        /// example, a 500 µs delay with a 20 ms period gives 0.025 frames.
        /// </summary>
        private double TriggerDelayInFrames { get { return .001 * ConfigHelperBase.XTriggerDelayMicroseconds / FramePeriodMs; } }

		protected abstract double ExposureMs { get; }
        protected abstract double GlowMs { get; }

		protected double FramePeriodMs { get { return m_trigger.FramePeriodMs(ExposureMs, GlowMs); } }

        /// <summary>
        /// The larger of 30 µm and 5 sensor pixels. A 0.5 µm pixel gives 30 µm; an 8 µm pixel gives
        /// 40 µm.
        /// </summary>
        protected virtual double StripExtensionMicrons { get { return Math.Max(30.0, 5 * m_sensorResolution.PixelSizeMicrons); } }

        protected Pair<PointD, double> GetActualStripLimits(PointD requestedFrom, double requestedToX)
        {
            // Both ends are pushed outward along the direction of travel. From 1000 to 2000 with a
            // 30 µm extension becomes 970 to 2030. If the two X values are equal, the sign is 0
            // and nothing changes.
            var extensionDirection = Math.Sign(requestedToX - requestedFrom.X);
            var newFrom = requestedFrom.X - extensionDirection * StripExtensionMicrons;
            var newTo = requestedToX + extensionDirection * StripExtensionMicrons;
            return new Pair<PointD, double>(new PointD(newFrom, requestedFrom.Y), newTo);
        }

        protected List<T> AcquireAndProjectStrip<PipelineInfo, T>(PointD stripFromXY,
                                                                  double stripToX,
                                                                  double expMs,
                                                                  List<Pair<double, double>> xzTable,
                                                                  Func<PipelineInfo, T> projection,
                                                                  Func<IntPtr, Size, Int32, UInt16, PipelineInfo> makePipeline)
            where PipelineInfo : StripImagePipelineInfo
        {
            var stripLength = Math.Abs(stripFromXY.X - stripToX);
            var velocity = FrameOverlapVelocity();

            // A zero-length strip is captured as a single frame, without running the motion
            // calculation.
            int stripFrames = stripLength == 0 ? 1 : CalculateTotalFrames(stripLength, velocity);
            // Without a table, null is passed to the trigger setup instead of X/Z counts.
            var xzCounts = xzTable != null ? m_scanner.GetXZCounts(xzTable).ToList() : null;

            try
            {
                m_trigger.ConfigureInterpolateZFromXSeries(stripFrames, xzCounts);
                Stage.ConfigureXServoForStrip();
				Stage.SetXYMotionPrecision(5, m_scanner.XYStageSettleTimeMs);
                
				// The move is commanded before the position fields are set, so those fields must
				// be ready before the first frame is projected.
				Stage.MoveToXAtVelocity(stripToX, velocity, true);

				// Offset in microns from the sensor centre to the ROI's top-left corner.
				var acqDelta = UnbinnedPixelSize * (new Size(SensorExtentWithRoi.Location) - new Size(DrawingUtil.Center(m_scanner.PhysicalSensorPatch)));
                m_fromSampleOrigin = stripFromXY - DataUtilitiesBase.ObjectiveOffsetFromNominal(m_objective.Name).SizeD + acqDelta;
				m_tileExtentMicrons = UnbinnedPixelSize * SensorExtentWithRoi.Size;

                var firstXZ = new Pair<double, double>(stripFromXY.X, 0);
                // Only the X count of the strip start is needed, so Z is given as 0.
                var x = Stage.GetXZCounts(new[] { firstXZ }).First().First;
                // Gets the start X in counts and counts per micron (the inverse of the stage
                // step), plus the trigger delay in frames, so that triggered X counts can be
                // turned into micron offsets.
                m_positionHelper = new StripPositionHelper(x, 1 / Stage.StepSize.X, TriggerDelayInFrames);

                return AcquirePlanes(stripFrames, (float)expMs, projection, makePipeline);
            }
            finally
            {
				// Cleanup order: stop triggering, release any queued X/Z moves, restore the servo
				// settings changed for the strip, wait for both axes to stop, then return to
				// single-frame triggering.
				m_trigger.CancelAcquisition();
				m_scanner.TriggerPendingXZMoves();

                Stage.RestoreXServo();
                m_scanner.WaitForXStageMotionComplete();
                m_scanner.WaitForZStageMotionComplete();
				m_trigger.ConfigureSingleFrame();
				
            }
        }
        private SizeD m_tileExtentMicrons;
        private PointD m_fromSampleOrigin;
        private StripPositionHelper m_positionHelper;

        protected StripImagePipelineInfo MakeStripInfo(IntPtr image, Size imSize, Int32 index, UInt16 darkSignal)
        {
			int x = m_trigger.GetTriggeredX(index);

			// Each frame's rectangle is the strip origin shifted along X by the offset computed
			// from its triggered X count. Every frame has the same extent.
			var delta = m_positionHelper.CalculateXStripOffset(x);

            var sampleRect = new RectangleD(m_fromSampleOrigin + new SizeD(delta, 0), m_tileExtentMicrons);
            return new StripImagePipelineInfo(image, imSize, index, darkSignal, sampleRect);
        }

        /// <summary>
        /// gets the stage velocity for streaming strips.  it's the minimum of the maximum velocity achievable for frame overlap and the maximum velocity
        /// that the stage will provide.
        /// </summary>
        private double FrameOverlapVelocity()
        {
            var maxStageSpeed = m_scanner.StageInfo.Speed.X;
            // Field width in µm divided by the frame period in seconds, reduced by the overlap.
            // For example, 2000 px × 0.5 µm/px = 1000 µm; 1000 µm / 0.05 s × 0.95 = 19000 µm/s.
            // The result is then capped by the stage's X speed.
            var overlapConstrainedSpeed = SensorExtentWithRoi.Width * m_scanner.Get_MPP(m_objective.Name).Width / (FramePeriodMs / 1000) * (1 - FrameOverlapFactor);
            return Math.Min(maxStageSpeed, overlapConstrainedSpeed);
        }


        /// <summary>
        /// In the strip-acquisition case, determine a frameCount that will accomodate a strip of this length
        /// and acceleration velocity constraints.
        /// </summary>
        private int CalculateTotalFrames(double stripWidthMicrons, double maxSpeedMicronsPerSec)
        {
            var accel = m_scanner.StageInfo.Acceleration.X;
            double accelTime = maxSpeedMicronsPerSec / accel;


            var accelDist = 0.5 * accel * Math.Pow(accelTime, 2);

            // If accelerating to full speed would take more than half the strip, the profile
            // becomes a triangle: it accelerates over half the strip and peaks at a lower speed.
            if (accelDist > stripWidthMicrons / 2)
            {
                accelDist = stripWidthMicrons / 2;
                accelTime = Math.Sqrt(2 * accelDist / accel);
                maxSpeedMicronsPerSec = accel * accelTime;
            }


            var constantSpeedDist = stripWidthMicrons - 2 * accelDist;
            var constantSpeedTime = constantSpeedDist / maxSpeedMicronsPerSec;

            var stripTime = 2 * accelTime + constantSpeedTime;
            // Two extra frames are added to the rounded-up count. For example, accel 100000 µm/s²
            // and speed 20000 µm/s give 0.2 s and 2000 µm to accelerate. A 10000 µm strip then
            // cruises 6000 µm in 0.3 s, for 0.7 s in total; at a 50 ms period that is 14 + 2 = 16
            // frames. A 2000 µm strip takes the triangle path: 0.141 s each way, 0.283 s in total,
            // giving 6 + 2 = 8 frames.
            var numFramesRequired = (int)Math.Ceiling(stripTime / (FramePeriodMs / 1000)) + 2;

            return numFramesRequired;
        }
    }
}
