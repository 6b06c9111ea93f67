/*
 * Finds a focused 3D point on a shading reference slide. FindSite first takes a fluorescence
 * reference for a fixed DAPI filter pair if none is stored. It then moves to the slide centre,
 * reads the coverslip top with the height sensor, derives a focus estimate and acquires a 4x
 * mosaic over a nominal extent. ShadingSiteFinder picks a random clean site in it, and a spot
 * autofocus there sets the final Z. The site finder is created in the constructor, so the
 * test-only setters can be used right after construction.
 */
using FenteRia;
using Lego.Acquisition.Impl;
using Lego.Data;
using Mango.Data;
using Scanner.Acquisition;
using Scanner.Data;
using static Scanner.Data.AutoFocusBase;
using System.Collections.Generic;

namespace Lego.Acquisition
{
	public class ShadingReferenceSiteLocator : InstrumentTaskWithProgress
	{
		private ILegoSlideScanner m_scanner;

		private bool m_useFlowCellArtifact;

		/// <summary>
		/// Set by MeasureCoverslipTopOnCleanSite and read by AcquireSimpleMosaic, so FindSite must
		/// measure before acquiring the mosaic.
		/// </summary>
		private HsoReading m_cleanSiteHeightReading;

		/// <summary>
		/// Set in AcquireSimpleMosaic and reused as the starting Z for the spot autofocus.
		/// </summary>
		private double m_estimatedFocus;

		private MonoImageWithExtent<ushort> m_mosaic;

		private ShadingSiteFinder m_siteFinder;

		private PointD_3D m_site;

		public PointD_3D Site => m_site;

		internal MonoImageWithExtent<ushort> MosaicForTest => m_mosaic;

		internal double FocusEstimateForTest => m_estimatedFocus;

		internal int RandomSeedForTest
		{
			set
			{
				m_siteFinder.RandomSeedForTest = value;
			}
		}

		internal string DiagnosticImageFolder
		{
			set
			{
				m_siteFinder.DiagnosticImageFolder = value;
			}
		}

		public ShadingReferenceSiteLocator(ILegoSlideScanner scanner, bool useFlowCellArtifact)
			: base(InstrumentTaskType.Acquisition, "Shading reference artifact site location", "Loc Sht Ref")
		{
			m_scanner = scanner;
			m_useFlowCellArtifact = useFlowCellArtifact;
			// A missing filter only produces a log line; construction continues.
			if (DataExtensionHelper.GetExcitedFilterByID(m_scanner, ShadingDAPIExcitedPair().IDString) == null)
			{
				FenteRia.Log.TraceInformation($"Scanner does not have a {ShadingDAPIExcitedPair().ExcitedBand} excitation filter - will assume standard exposure times.");
			}
			m_siteFinder = new ShadingSiteFinder();
		}

		/// <summary>
		/// Chooses the flow-cell nominal extent when the flow-cell artifact is used, otherwise the
		/// coverslipped one.
		/// </summary>
		private RectangleD ExtentForSiteSearch()
		{
			if (!m_useFlowCellArtifact)
			{
				return Lego.Data.ReferenceSlideInfo.CoverSlippedNominalExtent;
			}
			return Lego.Data.ReferenceSlideInfo.FlowCellNominalExtent;
		}

		private static ExcitedFilterPair ShadingDAPIExcitedPair()
		{
			return new ExcitedFilterPair(FilterInfo.DAPI_OPAL570_690_FILTER, 2);
		}

		private Objective ShadingDAPIObjective()
		{
			return HWAccess.Get4xObjective(m_scanner);
		}

		private SpectralSegmentBasis ShadingDAPIBand()
		{
			return SpectralHelpers.ApplyExposureTime(new SpectralSegmentRules(ShadingDAPIExcitedPair(), 0, false), ConfigHelper.ShadingReferenceScanExposureMs);
		}

		private bool HaveReference()
		{
			return m_scanner.FluorescenceReferenceStore.ContainsReferenceFor(ShadingDAPIObjective(), ShadingDAPIExcitedPair(), false);
		}

		protected override void ProcessImpl()
		{
			m_site = FindSite();
		}

		private PointD_3D FindSite()
		{
			FireNewsEvent("Determining shading reference field location");
			// The reference is taken only when the store lacks one for the 4x objective and this
			// filter pair.
			if (!HaveReference())
			{
				FireStatusDetailsEvent("Light source reference is missing, taking it");
				FluorescenceReferenceTaker fluorescenceReferenceTaker = new FluorescenceReferenceTaker(m_scanner, new ExcitedFilterPair[1] { ShadingDAPIExcitedPair() }, FluorescenceReferenceTaker.Coverage.OverviewOnly, null);
				fluorescenceReferenceTaker.Process(m_cancelToken);
			}
			StageRegionUtilities.MoveToSlideCenter(m_scanner, ConfigHelper.SetupCarrierShadingSlide, EImagingMode.im_Fluorescence, false);
			FireStatusDetailsEvent("Measure coverslip top with HSO");
			m_cleanSiteHeightReading = MeasureCoverslipTopOnCleanSite();
			FireStatusDetailsEvent("Acquire mosaic of shading artifacts");
			m_mosaic = AcquireSimpleMosaic();
			FireStatusDetailsEvent("Locate clean sites");
			List<PointD> sites = m_siteFinder.FindAllSites(m_mosaic);
			// No candidate sites ends the task with SlideTaskFailedException before any focusing.
			if (!CollectionUtilities.HasItems(sites))
			{
				throw new SlideTaskFailedException("can't find suitable clean shading region");
			}
			FireStatusDetailsEvent("Focus at single clean site");
			PointD site = m_siteFinder.SelectRandomSite(sites);
			FenteRia.Log.TraceDebug("Searching for reference field at {0}", site);
			FireStatusDetailsEvent("Find focus at single site");
			// Focusing uses ten times the shading exposure, e.g. a configured 50 ms becomes 500
			// ms; only the first exposure entry is used.
			float shadingExposure = ShadingDAPIBand().Exposure[0];
			SpectralSegmentBasis sourceBand = SpectralHelpers.ApplyExposureTime(ShadingDAPIBand(), 10f * shadingExposure);
			FocusReading focusReading = FindFocus(new PointD_3D(site, m_estimatedFocus), sourceBand);
			FireStatusDetailsEvent("Found focus for shading scan");
			// X and Y come from the chosen site, Z from the autofocus reading.
			return new PointD_3D(site, focusReading.Z);
		}

		private HsoReading MeasureCoverslipTopOnCleanSite()
		{
			// The reading is always taken at the centre of the coverslipped nominal extent, even
			// when the flow-cell extent is searched.
			PointD center = Lego.Data.ReferenceSlideInfo.CoverSlippedNominalExtent.Center;
			HsoReading hsoReading = new HsoHelper(m_scanner, null).TakeHsoReading(center, HsoHelper.SweepDirection.TowardHigherZ, m_cancelToken);
			if (!hsoReading.Valid)
			{
				throw new HeightSensingException("unable to measure coverslip top with HSO");
			}
			return hsoReading;
		}

		private MonoImageWithExtent<ushort> AcquireSimpleMosaic()
		{
			double microns = m_useFlowCellArtifact ? ConfigHelper.FlowCellThicknessMicrons : ConfigHelperBase.CoverSlipThickness;
			// For a flow cell the measured Z is moved by coverslip thickness minus flow-cell
			// thickness: Z 100, coverslip 170 and flow cell 300 give coverslipZ -30, to which the
			// focus offset for the chosen thickness is added.
			double coverslipZ = m_useFlowCellArtifact ? (m_cleanSiteHeightReading.Z + ConfigHelperBase.CoverSlipThickness - ConfigHelper.FlowCellThicknessMicrons) : m_cleanSiteHeightReading.Z;
			m_estimatedFocus = coverslipZ + FocusInfo.CoverSlipFocusOffset(microns, 1.51);
			ShadingReferenceColProcessorFL shadingReferenceColProcessorFL = new ShadingReferenceColProcessorFL(m_scanner, ExtentForSiteSearch(), ShadingDAPIObjective(), ShadingDAPIBand(), m_estimatedFocus);
			shadingReferenceColProcessorFL.Process(m_cancelToken, 10);
			return shadingReferenceColProcessorFL.Image;
		}

		private FocusReading FindFocus(PointD_3D positionXYZ, SpectralSegmentBasis sourceBand)
		{
			// A throwaway protocol at 4x resolution exists only to build the fluorescence
			// sharpness tabulator for this one focus search.
			AcqResolution singFocAR = new AcqResolution("", 4f, 1);
			Protocol prot = new Protocol("single use", EImagingMode.im_Fluorescence, singFocAR, singFocAR);
			SpotAutoFocuser spotAutoFocuser = new SpotAutoFocuser(new SharpnessTabulatorFL(m_scanner, prot, sourceBand));
			// The search starts from the given position, which carries the estimated focus from
			// the mosaic step.
			spotAutoFocuser.SetupForProcessing(positionXYZ, 240.0, EImagingMode.im_Fluorescence, 10.0);
			spotAutoFocuser.Process(m_cancelToken, 20);
			return spotAutoFocuser.Reading;
		}
	}
}
