/*
 * Builds and saves the scanner's brightfield reference images in two passes. First, on the setup
 * grid slide, it focuses once with the height sensor at the grid's upper-left corner. For each
 * filter bandwidth and objective it then auto-exposes, images a 4x4 grid and saves a
 * dark-corrected median cube per pair. Second, on the plastic-and-label slot, it images a 5x3 grid
 * of label frames and saves a dark-corrected ranked image. Errors for each reference are added to
 * FailedReferences instead of stopping the run, and the store is saved at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using FenteRia;

using Mango.Data;

using Dralaren.Acquisition;

using Scanner.Acquisition;
using Scanner.Data;

namespace Lego.Acquisition;

public class BrightfieldReferenceTaker :
	BrightfieldReferenceTakerBase<ILegoSlideScanner>
{
	/// <summary>
	/// Objective names to acquire; each is paired with every entry of m_filterBandwidths, so the
	/// number of cubes is the product of the two lengths.
	/// </summary>
	internal string[] m_objectivesToMeasure;
	
	internal TunableFilterBandwidth[] m_filterBandwidths =
		new[] { Data.DataUtilities.BrightfieldReferenceTunableFilterBandwidth };

	/// <inheritdoc />
	public BrightfieldReferenceTaker(ILegoSlideScanner scanner) : base(scanner, "Brightfield references")
	{
		m_objectivesToMeasure = Data.DataUtilities.BrightfieldReferenceObjectivesNames;
	}

	/// <inheritdoc />
	protected override void ProcessImpl()
	{
		#region Make brightfield (objective-dependent) references

		var slot = Scanner.StageInfo.SelectedSlideIndex;
		StageRegionUtilities.MoveToSlideCenter(Scanner,
			Data.ConfigHelper.SetupCarrierGridSlide,
			EImagingMode.im_Brightfield);

		FailedReferences.Clear();
		// Grid origin in stage coordinates; it is also the single site where the height sensor is
		// read below.
		var upperLeftGridCoordinate = new PointD(10000, 44000);
		var gridPoints =
			MakeAcquisitionPoints(upperLeftGridCoordinate, new SizeD(1000, 1000), new Size(4, 4));
		ValidateLocation(gridPoints);
		RectangleD gridArea = StageRegionUtilities.StageMotionExtent(Scanner, StageRegionType.eScopeSlideMicron);
		var upperLeftQcCoordinate = gridArea.Location;
		// The step is a quarter of the area width and half its height, less 1, over 5x3 points, so
		// the pattern spans the area minus 4 in X and minus 2 in Y and stays inside it.
		var qcPoints = MakeAcquisitionPoints(upperLeftQcCoordinate,
			gridArea.Size / new Size(4, 2) - new SizeD(1, 1), new Size(5, 3));

		var numberOfObjectiveMSIs = m_objectivesToMeasure.Length * m_filterBandwidths.Length;
		// Progress counts one step per grid image per objective and bandwidth, plus one per QC
		// point; with 3 objectives and one bandwidth this is 16*3 + 15 = 63.
		m_totalProgressSteps = gridPoints.Count * numberOfObjectiveMSIs
			+ qcPoints.Count;
		m_progressNow = 1;
		FireStatusDetailsEvent("Acquiring grid references images");
		FireCurrentProgressEvent(this);

		var hsoReading = new Data.HsoHelper(Scanner, null)
				.MeasureAtSites(new[] { upperLeftGridCoordinate }, m_cancelToken)[0];

		// No grid reference can be focused without this reading, so the whole run is aborted
		// rather than recorded in FailedReferences.
		if (!hsoReading.Valid)
		{
			throw new HeightSensingException("Cannot find focus on blank slide.");
		}

		// Every grid image uses this one Z; each objective's own offset is added only when it
		// auto-exposes.
		var focusNominalZ = hsoReading.Z +
			FocusInfo.CoverSlipFocusOffset(ConfigHelperBase.CoverSlipThickness, 1.51);

		AcquireMultispectralReferences(gridPoints, focusNominalZ,
			m_objectivesToMeasure, m_filterBandwidths);

		#endregion // Make brightfield (objective-dependent) references

		#region Make non-objective-dependent references

		var labelSlotIndex = StageRegionUtilities.IndexOfFirstRegion(Scanner, StageRegionType.eScopeSlideMicron);
		Scanner.MoveToRegionCenter(labelSlotIndex +
			Data.ConfigHelper.SetupCarrierPlasticAndLabelSlide);
		MakeNonObjectiveDependentReferences(qcPoints);

		#endregion //make non-objective-dependent references

		var msg1 = "Saving brightfield references";
		FireStatusDetailsEvent(msg1);
		Log.TraceInformation(msg1);
		SaveBrightfieldReferences();

		FireCurrentProgressEvent(this);
	}

	/// <summary>
	/// Take a brightfield reference, dark correct it, and write it to disk.
	/// </summary>
	protected void AcquireMultispectralReferences(List<PointD> points,
		double focusNominalZ, string[] objectiveNames, TunableFilterBandwidth[] bandwidths)
	{
		var fileMaker = "Raw brightfield grid acquisition.";
		Log.TraceInformation(fileMaker);
		FireNewsEvent(fileMaker);

		Rectangle roi = Scanner.VirtualSensorPatch;
		var desiredCountLevel = 50.0f;

		try
		{
			// Bandwidth is the outer loop, so the MSI rules are built once per bandwidth and
			// reused for every objective.
			foreach (TunableFilterBandwidth bandwidth in bandwidths)
			{
				var msiRules = Data.DataUtilities.BFMsiRules(Scanner, bandwidth);

				foreach (string objectiveName in objectiveNames)
				{
					// The inner try keeps one failed objective and bandwidth pair from skipping
					// the remaining pairs.
					try
					{
						SizeD_3D objectiveOffset =
							DataUtilitiesBase.ObjectiveOffsetFromNominal(objectiveName);
						// Auto-exposure runs at the first grid point, shifted by the objective's
						// offset from nominal, before the whole grid is imaged.
						Scanner.MoveToXYZ(new PointD_3D(points[0], focusNominalZ) + objectiveOffset);
						Objective objective = Scanner.ScopeInfo.GetObjectiveByName(objectiveName);
						FireStatusDetailsEvent($"Acquiring {GetObjectiveMagAsString(objective)} references");
						var acqRes = new AcqResolution(objective, 1);
						// The exposure search aims for a count level of 50 within the bounds 1e-4
						// to 1e-1, and only its First value is passed on to the reference capture.
						Pair<float, int> expMult = Scanner.AutoExposeBFCube(acqRes, msiRules, roi, desiredCountLevel, 1e-4, 1e-1);

						var referenceCubes =
							Scanner.TakeBFCubeReferences(points.Select(p => new PointD_3D(p, focusNominalZ)).ToList(),
								objectiveName, msiRules, expMult.First);
						// Combining all grid images into one dark-corrected median image gives a
						// single reference cube per pair.
						var singleReference = DarkCorrectedMedianImage(referenceCubes);
						var newCube = new Cube(singleReference.Data, singleReference.Info);
						Scanner.BrightfieldReferenceStore.SaveSpectralReference(newCube);
					}
					catch (Exception e)
					{
						var me = string.Format("Objective-dependent grid acquisitions error for {0}x{1}.",
							objectiveName, bandwidth);
						Log.TraceDebug("{0} {1}", me, e.Message);
						Log.TraceDebug("{0}", e.StackTrace);
						FailedReferences.Add(me);
					}
				}
			}
		}
		finally
		{
			// This runs even after an exception, so the scope always ends with no objective, the
			// brightfield filter and the tunable filter at its reference position.
			Scanner.SetObjectiveFilterAndLctfTruck("None", Scanner.ScopeInfo.BrightfieldFilter,
				TunableFilterPosition.Reference);
			Log.TraceInformation("Returned to brightfield state after reference acquisition attempts");
			CancelIfRequested();
		}
	}
	
	private string GetObjectiveMagAsString(Objective o)
	{
		// Nominal magnifications below 10 are labelled "5X", and all others are doubled, so a
		// nominal 20 shows as "40X".
		return (o.NominalMag < 10f) ? "5X" : string.Format("{0}X", 2 * (int)o.NominalMag);
	}

	#region Make slot-and-carrier-specific brightfield references

	private void MakeNonObjectiveDependentReferences(IEnumerable<PointD> points)
	{
		var msg = "Non-objective-dependent references acquisition";
		Log.TraceInformation(msg);
		FireNewsEvent(msg);
		FireCurrentProgressEvent(this);

		try
		{
			// The label slot index is the first scope slide region plus the configured setup
			// offset, the same index ProcessImpl moved to.
			int index = StageRegionUtilities.IndexOfFirstRegion(Scanner, StageRegionType.eScopeSlideMicron) +
				Data.ConfigHelper.SetupCarrierPlasticAndLabelSlide;
			Scanner.MoveToRegionCenter(index);

			// Gains come from auto-exposing the label region once and are reused for every frame,
			// so all frames share the same gains.
			float[] preferredAnalogGains = 
				Scanner.AutoExposeLabel(null, index);

			var labels = new List<ColorImage<ushort>>();
			foreach (PointD point in points)
			{
				labels.Add(Scanner.TakeRawLabelImage(point, preferredAnalogGains));
			}

			// The rank is never below Count - 2; with the 15 QC points it is at least 13.
			uint rank = Math.Max(MedianRank(labels), (uint)(labels.Count - 2));

			ColorImage<ushort> singleReference = DarkCorrectedRankedImage(labels, rank);

			Scanner.BrightfieldReferenceStore.SaveLabelReference(singleReference);

			// No exception was thrown, so the references were successfully taken.
			Log.TraceInformation("Label references acquisition finished");
		}
		catch (Exception ex)
		{
			Log.TraceDebug("Slot acquisition error {0}", ex.Message);
			Log.TraceDebug("{0}", ex.StackTrace);
			FailedReferences.Add(
				$"Non-objective-dependent reference acquisition error.");
		}

		CancelIfRequested();
	}


	#endregion //Make slot-and-carrier-specific brightfield references

	#region Reference storage

	#region Overrides of ReferenceTakerBase

	/// <summary>
	/// Loading is skipped when the scanner has no reference store.
	/// </summary>
	protected override void RestoreBrightfieldReferences()
	{
		if (Scanner.BrightfieldReferenceStore != null)
		{
			Scanner.BrightfieldReferenceStore.Load();
		}
	}

	#endregion

	/// <summary>
	/// Writes out the store that SaveSpectralReference and SaveLabelReference filled during this
	/// run.
	/// </summary>
	protected override void SaveBrightfieldReferences()
	{
		Scanner.BrightfieldReferenceStore.Save();
	}

	#endregion // Reference storage
}
