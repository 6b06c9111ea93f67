/*
 * Decides which hardware disengagement a stage move needs from the type of the currently selected
 * region and the type of the destination region. The scanner's stage info supplies both types.
 * Source types are tested in a fixed order and the first one that matches decides the result. A
 * pair no branch covers yields MoveToRegionAction.None.
 */
using Dralaren.Acquisition;

namespace Scanner.Data
{
	public class MoveToRegionChecker
	{
		/// <summary>
		/// Read on every call, so the result reflects the selection and region list at that moment.
		/// </summary>
		protected Scanner.Acquisition.IVectorizedSlideScanner m_scanner;

		public MoveToRegionChecker(Scanner.Acquisition.IVectorizedSlideScanner scanner)
		{
			m_scanner = scanner;
		}

		/// <summary>
		/// Call before the move changes the selected region, because the source type comes from
		/// StageInfo.SelectedRegion. For example, BrightfieldSlide to LoadPoint gives
		/// DisengageCondenserAndZ, and BrightfieldSlide to Overview gives None.
		/// </summary>
		public virtual MoveToRegionAction GetActionforMoveTo(int regionIndex)
		{
			var destinationRegionType = GetRegionTypeFromIndex(regionIndex);

			if (MovingFromFLSlideRegion())
			{
				// From a fluorescence slide, moves to another slide type or to the overview match
				// neither branch and return None.
				if (IsArtifactRegion(destinationRegionType) || IsFiducialRegion(destinationRegionType) ||
				IsLoadPointRegion(destinationRegionType))
				{
					return MoveToRegionAction.DisengageCondenserAndZ;
				}
				else if (IsLabelRegion(destinationRegionType))
				{
					return MoveToRegionAction.DisengageCondenser;
				}
			}
			else if (MovingFromBFSlideRegion())
			{
				if (IsFLSlideRegion(destinationRegionType) || IsLabelRegion(destinationRegionType))
				{
					return MoveToRegionAction.DisengageCondenser;
				}
				else if (IsArtifactRegion(destinationRegionType) || IsFiducialRegion(destinationRegionType) ||
				IsLoadPointRegion(destinationRegionType))
				{
					return MoveToRegionAction.DisengageCondenserAndZ;
				}
			}
			else if (MovingFromArtifactRegion())
			{
				// Any move from an artifact-type region to a non-artifact region, including slides
				// and the overview, disengages both condenser and Z.
				if (!IsArtifactRegion(destinationRegionType))
				{
					return MoveToRegionAction.DisengageCondenserAndZ;
				}
			}
			else if (MovingFromOverviewRegion())
			{
				if (IsFLSlideRegion(destinationRegionType) || IsLabelRegion(destinationRegionType))
				{
					return MoveToRegionAction.DisengageCondenser;
				}
				else if (IsArtifactRegion(destinationRegionType) || IsFiducialRegion(destinationRegionType) ||
				IsLoadPointRegion(destinationRegionType))
				{
					return MoveToRegionAction.DisengageCondenserAndZ;
				}
			}
			else if (MovingFromLabelRegion())
			{
				// From a label region, every slide type and the overview need only the condenser
				// disengaged; label to label returns None.
				if (IsFLSlideRegion(destinationRegionType) || IsBFSlideRegion(destinationRegionType) || IsOverviewRegion(destinationRegionType) || IsWFOVSlideRegion(destinationRegionType))
				{
					return MoveToRegionAction.DisengageCondenser;
				}
				else if (IsArtifactRegion(destinationRegionType) || IsFiducialRegion(destinationRegionType) ||
				IsLoadPointRegion(destinationRegionType))
				{
					return MoveToRegionAction.DisengageCondenserAndZ;
				}
			}
			else if (MovingFromFiducialRegion())
			{
				// Fiducial to fiducial returns None; every other destination returns
				// DisengageCondenserAndZ, including the four artifact types.
				if (!IsFiducialRegion(destinationRegionType))
				{
					return MoveToRegionAction.DisengageCondenserAndZ;
				}

			}
			else if (MovingFromLoadPointRegion())
			{
				if (!IsLoadPointRegion(destinationRegionType))
				{
					return MoveToRegionAction.DisengageCondenserAndZ;
				}

			}
			else if (MovingFromWFOVSlideRegion())
			{
				if (IsFLSlideRegion(destinationRegionType) || IsLabelRegion(destinationRegionType))
				{
					return MoveToRegionAction.DisengageCondenser;
				}
				else if (IsArtifactRegion(destinationRegionType) || IsFiducialRegion(destinationRegionType) ||
				IsLoadPointRegion(destinationRegionType))
				{
					return MoveToRegionAction.DisengageCondenserAndZ;
				}
			}

			// Reached when no source branch matches or the matched branch has no rule for the
			// destination.
			return MoveToRegionAction.None;
		}

		protected StageRegionType GetRegionTypeFromIndex(int regionIndex)
		{
			// Indexes StageInfo.Regions directly, with no range check here.
			return m_scanner.StageInfo.Regions[regionIndex].Type;
		}

		protected bool MovingFromFLSlideRegion()
		{
			return IsFLSlideRegion(m_scanner.StageInfo.SelectedRegion.Type);
		}

		protected bool MovingFromBFSlideRegion()
		{
			return IsBFSlideRegion(m_scanner.StageInfo.SelectedRegion.Type);
		}

		protected bool MovingFromArtifactRegion()
		{
			return IsArtifactRegion(m_scanner.StageInfo.SelectedRegion.Type);
		}

		protected bool MovingFromOverviewRegion()
		{
			return IsOverviewRegion(m_scanner.StageInfo.SelectedRegion.Type);
		}

		protected bool MovingFromLabelRegion()
		{
			return IsLabelRegion(m_scanner.StageInfo.SelectedRegion.Type);
		}

		protected bool MovingFromFiducialRegion()
		{
			return IsFiducialRegion(m_scanner.StageInfo.SelectedRegion.Type);
		}

		protected bool MovingFromLoadPointRegion()
		{
			return IsLoadPointRegion(m_scanner.StageInfo.SelectedRegion.Type);
		}

		protected bool MovingFromWFOVSlideRegion()
		{
			return IsWFOVSlideRegion(m_scanner.StageInfo.SelectedRegion.Type);
		}

		protected bool IsFLSlideRegion(StageRegionType regionType)
		{
			return regionType == StageRegionType.FluorescenceSlide;
		}

		protected bool IsBFSlideRegion(StageRegionType regionType)
		{
			return regionType == StageRegionType.BrightfieldSlide;
		}

		/// <summary>
		/// Groups four stage types as artifacts; Fiducial and LoadPoint themselves are separate and
		/// not included.
		/// </summary>
		protected bool IsArtifactRegion(StageRegionType regionType)
		{
			return regionType == StageRegionType.FiducialArtifact || regionType == StageRegionType.LoadPointArtifact
			|| regionType == StageRegionType.LoadPointArtifact2 || regionType == StageRegionType.Artifact;
		}

		protected bool IsOverviewRegion(StageRegionType regionType)
		{
			return regionType == StageRegionType.Overview;
		}

		protected bool IsLabelRegion(StageRegionType regionType)
		{
			return regionType == StageRegionType.LabelRegion;
		}

		protected bool IsFiducialRegion(StageRegionType regionType)
		{
			return regionType == StageRegionType.Fiducial;
		}

		protected bool IsLoadPointRegion(StageRegionType regionType)
		{
			return regionType == StageRegionType.LoadPoint;
		}

		protected bool IsWFOVSlideRegion(StageRegionType regionType)
		{
			return regionType == StageRegionType.WfovSlide;
		}

	}



}
