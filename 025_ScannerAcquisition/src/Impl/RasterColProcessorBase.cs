using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Mango;
using Mango.Data;

using Dralaren.Acquisition;

using PelbeTor;

using FenteRia;

namespace Scanner.Acquisition.Impl
{
    using System.Diagnostics;

    using Scanner.Acquisition;
    using Scanner.Data;

    /// <summary>
    ///     A column processor base class for Raster calculations common to FL and BF imaging.
    /// </summary>
    public abstract class RasterColProcessorBase<ScannerType> : ColumnProcessor
        where ScannerType : IVectorizedSlideScanner
    {
        #region Fields

        /// <summary>
        ///     The column origin.
        /// </summary>
        protected Point m_colOrigin;

        /// <summary>
        ///     AcqResolution used for scanning.
        /// </summary>
        protected readonly AcqResolution m_resolution;

        /// <summary>
        ///     Scanner used for scanning.
        /// </summary>
        protected readonly ScannerType m_scanner;

        /// <summary>
        ///     FocusInfo used for scanning.
        /// </summary>
        protected readonly FocusInfo m_focusInfo;

        /// <summary>
        ///     Tile size in pixels.
        /// </summary>
        protected readonly Size m_tileSizePixels;

        /// <summary>
        ///     Detection bands used for scanning.
        /// </summary>
        protected readonly SpectralSegmentBasis[] m_bands;

        /// <summary>
        ///     Pixel size in microns.
        /// </summary>
        protected readonly SizeD m_pixelSizeMicrons;

        /// <summary>
        ///     Mode used for scan; BF or FL.
        /// </summary>
        private readonly EImagingMode m_imagingMode;

        /// <summary>
        /// A test to see acquisition sharpness.
        /// </summary>
        protected AutoFocusBase.ITabulateSharpnesses m_sharpnessTabulator;

        /// <summary>
        /// Time at which the focus was updated
        /// </summary>
        protected DateTime m_focusUpdateTime;

        /// <summary>
        /// Upper bound in seconds on the wait between drift updates; Pending takes the smaller of
        /// this and the per-objective interval, so while it stays at its default of zero an update
        /// is due whenever any time has passed since the last one.
        /// </summary>
        protected Double MAX_DRIFT_CORRECTION_INTERVAL_SEC;

        /// <summary> TiffCreator-backing private field. </summary>
        private BufferedTiffCreatorBase<FieldColumn> m_tiffCreator;

        #endregion

        /// <summary>
        ///     Sets up the grid over the slide region image (its extent and mask) for the given
        ///     resolution, bands and focus map; the pixel size is the objective's microns per pixel
        ///     times the binning, and the tile size in pixels follows from it.
        /// </summary>
        protected RasterColProcessorBase(ScannerType scanner, AcqResolution resolution, MonoImageWithExtent<byte> slideRegionImage,
            SizeD tileSize, Size mosaicGrid, RectangleD stageConstraint, EImagingMode imagingMode,
            IEnumerable<SpectralSegmentBasis> bands, FocusInfo focusInfo, string name, string description)
            : base(slideRegionImage.Extent, slideRegionImage.Image, tileSize, stageConstraint,
                DataUtilitiesBase.ObjectiveOffsetFromNominal(resolution.ObjectiveName).SizeD, 0, name, description)
        {
            m_scanner = scanner;
            m_resolution = resolution;
            m_imagingMode = imagingMode;
            m_bands = bands.ToArray();
            m_focusInfo = focusInfo;
            m_pixelSizeMicrons = scanner.Get_MPP(resolution.ObjectiveName) * resolution.Binning;
            m_tileSizePixels = (tileSize / m_pixelSizeMicrons).ToSize;
        }

        /// <summary>
        ///     Gets the effective camera settings for a specific scan.
        /// </summary>
        /// <returns>
        ///     The effective camera settings for a specific scan.
        /// </returns>
        public abstract CameraSettings GetCameraSettings();

        // Get\Set(): m_tiffCreator
        public BufferedTiffCreatorBase<FieldColumn> TiffCreator
        {
            // Returns the bufferedTiffCreatorBase to the caller
            protected get
            {
                // Create a local instance of this
                RasterColProcessorBase<ScannerType> self = this;

                // Return the bufferedTiffCreatorBase tied to this
                return self.m_tiffCreator;
            }

            // Sets the privately held TiffCreator with the value passed in by the caller
            set
            {
                // No null check is made here; the protected getter returns whatever was last
                // assigned.
                m_tiffCreator = value;
            }
        }

        /// <summary>
        /// Gets the name of the objective in use in m_resolution
        /// It is analogous to the &lt;Objective&gt; node in the scanner calibration file.
        /// </summary>
        protected String ObjectiveName
        {
            // Gets the objective name in the form of a node in the scanner calibration file
            get
            {
                // Create a local instance of this
                RasterColProcessorBase<ScannerType> self = this;

                // Return the ObjectiveName of this' resolution
                return self.m_resolution.ObjectiveName;
            }
        }

        /// <summary>
        ///     Takes the given sharpness tabulator.
        /// </summary>
        /// <param name="sharpnessTabulator">
        ///     The sharpness tabulator used to record sharpnesses.
        /// </param>
        public void SetSharpnessTaker(AutoFocusBase.ITabulateSharpnesses sharpnessTabulator)
        {
            // Save the given sharpness tabulator to this' sharpness tabulator
            m_sharpnessTabulator = sharpnessTabulator;
        }

        /// <summary>
        ///     Executes pending focus drift update once the drift update interval has elapsed.
        ///     The drift is measured at the focus sites nearest to the given site group
        ///     and added to the drift correction of the focus info.
        /// </summary>
        /// <param name="group"> The image site group upon which to guarantee the update.</param>
        protected void UpdateFocusDriftWhenPending(ImageSite[] group)
        {
            // If the sharpness tabulator exists and pending returns with the current timestamp
            if (m_sharpnessTabulator != null && Pending(DateTime.UtcNow))
            {
                // Only ScanFocusFindingFailedException is caught and logged; the correction and
                // timestamp then stay unchanged, so the update stays pending and is tried again on
                // the next group. Other exceptions propagate to the caller.
                try
                {
                    // Add the measured drift in Z to the focusInfo drift correction
					// in case there are exceptions (e.g.,  no focus locations near scanning location)
					// catch and log the exception with a tracewarning
					
					m_focusInfo.DriftCorrectionMicrons += MeasureDriftCorrectionAt(group);
                    
                    // Create a datetime instance
                    m_focusUpdateTime = DateTime.UtcNow;
                }
                catch (ScanFocusFindingFailedException e)
                {
					// Create a trace warning message string
                    var msg = e.Message;

                    // Trace a warning message 
                    Log.TraceWarning(msg);
                }
            }
        }

		/// <summary>
        /// Checks the objective and then the configuration to
        /// set the maximum drift correction interval
        /// </summary>
		private Boolean Pending(DateTime now)
        {
            // Interval in whole seconds, chosen from the objective name below.
            var time = 0;

            
            // Based on the objective in use, we will set the maximum
			// time between drift correction tile scans
            string objectiveName = m_resolution.ObjectiveName;
            // Objective names are compared with plain string equality here, unlike the NamesMatch
            // comparison in HWAccess, so a name differing only in the way NamesMatch tolerates
            // falls through to the final branch.
            if (objectiveName == StringLookup.br(-409165817))
            {
                time = ConfigHelperBase.FocusDriftUpdateIntervalSeconds20xObjective;
            }
            else if (objectiveName == StringLookup.br(-409165327))
            {
                time = ConfigHelperBase.FocusDriftUpdateIntervalSeconds20xLWDObjective;
            }
            else if (objectiveName == StringLookup.br(-409165811))
            {
                time = ConfigHelperBase.FocusDriftUpdateIntervalSeconds10xObjective;
            }
            else if (objectiveName == StringLookup.br(-409165806))
            {
                time = ConfigHelperBase.FocusDriftUpdateIntervalSeconds4xObjective;
            }
            else
            {
                // Any objective not matched above, including the wide field one, uses the same
                // interval as the first fallback branch.
                time = ConfigHelperBase.FocusDriftUpdateIntervalSeconds4xObjective;
            }

            // Check the drift correction factor
            ScannerType self = m_scanner;
            // A positive factor shortens the wait in proportion: an interval of 60 s with factor 2
            // waits 30 s, capped by the maximum. Zero or negative factors use the plain interval.
            Double scale = self.DriftCompensationStrategy.GetDriftFactor();
            Log.TraceDebug(StringLookup.br(-409165420), scale);

            // The time to wait based on the drift correction factor
            var timeToWait = scale > 0
                ? Math.Min(time/scale, MAX_DRIFT_CORRECTION_INTERVAL_SEC)
                : Math.Min(time, MAX_DRIFT_CORRECTION_INTERVAL_SEC);

			// The time since the focus was updated
            TimeSpan timeSinceUpdate = now - m_focusUpdateTime;

            // Checks whether time since focus update exceeds time to wait, and returns the result
            return timeSinceUpdate.TotalSeconds > timeToWait;
        }

		/// <summary>
        /// Measures focus drift near the specified location
        /// </summary>
		/// <param name="group"> The image site group upon which to measure focus drift.</param>
        /// <returns> The found drift correction value.</returns>
		private Double MeasureDriftCorrectionAt(ImageSite[] group)
		{
            // Create a list of points and fill it with coplanar points
			const int NumSitesUsedForDriftCorrection = 5;
			// Sites are ranked by distance along X only from the first site of the group, so group
			// must hold at least one element; up to five of the coplanar sites are kept, fewer if
			// fewer exist.
			List<IHaveXYZ<Double>> points =
				new List<IHaveXYZ<double>>(
								   GeometryHelpers.SelectCoplanarPoints<IHaveXYZ<double>>(
                                                        m_focusInfo.GetFocusSites(),
													    ConfigHelperBase.FocusOutlierThresholdMicrons,
                                                        GeometryHelpers.CheckOrder.Original,
                                                        true)
								   .OrderBy(p => Math.Abs(p.X-group[0].Location.X))
								   .Take(NumSitesUsedForDriftCorrection));

            // Create a new AutoFocuser
			AutoFocuser autoFocuser = new AutoFocuser(m_sharpnessTabulator, m_focusInfo) { DisableFocusPointRecording = true };

            // Create a new Doubles List
			List<Double> drifts = new List<Double>();

            // For each point in points
			foreach (IHaveXYZ<Double> point in points)
			{
                // Setup the autofocuser
                autoFocuser.SetupForProcessing(point, m_imagingMode);

                // Autofocus
			    autoFocuser.Process(m_cancelToken, ProgressUnits.DEFAULT_PROGRESS);
				// The estimate still includes the current drift correction only if
				// GetFocusEstimate applies it; the difference is added to DriftCorrectionMicrons,
				// so it is treated as an increment.
				Double knownGoodFocus = m_focusInfo.GetFocusEstimate(point).Z;
				// Points whose sharpness is not valid are dropped rather than counted as zero
				// drift, so one poor site does not pull the median.
				if (autoFocuser.Reading.SharpnessIsValid)
				{
                    // Add the difference of the focuser's measurement and the known focus to the list of drifts
					drifts.Add(autoFocuser.Reading.Z - knownGoodFocus);
				}
			}

			// If no valid drift was measured, throw a ScanFocusFindingFailedException
			if (drifts.Count == 0)
			{
				// Raised when every autofocus attempt fails or no coplanar site exists; the caller
				// catches it and keeps the previous correction.
				throw new ScanFocusFindingFailedException(StringLookup.br(-409165490));
			}

            // Sorting before indexing gives the median; with an even count it takes the upper
            // middle value, e.g. drifts {-1, 0.5, 2, 3} give 2.
            drifts.Sort();
			return drifts[drifts.Count/2];  // Return median	
		}
    }
}
