using System.Linq;
using FenteRia;
using Lego.Acquisition;
using Lego.Data;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;
using Scanner.Hardware;

namespace AlignmentApp.Core
{
    public class StageLevelingModel : BaseAlignmentAppModel
    {
        internal const string LEAVING_OBJECTIVE = "10x";
        internal const string EMPTY_OBJECTIVE = "EmptyObjective";

        // To hold the current settings
        private bool _disableSaveSetting;
        /// <summary>
        /// One instance is kept for the whole model, because the objective is later found again by
        /// reference equality rather than by name.
        /// </summary>
        private Objective _temporaryObjective = new Objective("10x", 1f);


        public StageLevelingModel(ILegoServiceScanner scanner)
            : base(scanner)
        {
        }

        // Get the FilterPair used at scanning, used when scanning with the temporary objective in stage leveling
        // we need to put one of the real filter pairs back, not the temporary
        internal FilterPair LEAVING_EPI_FILTER
        {
            get
            {
                return Scanner.ScopeInfo.BrightfieldFilter;
            }
        }

        void RemoveTemporaryObjective()
        {
            int pos = FenteRia.ArrayUtil.FindIndex(ObjectiveStore.MountedByPosition, t => ReferenceEquals(t, _temporaryObjective));
            // This assumes PrepareShow placed the temporary objective. If it is not found, the
            // index from FindIndex is used as it stands.
            ObjectiveStore.MountedByPosition[pos] = null;
        }

        ObjectiveStore ObjectiveStore => ((Scope)Scanner.ScopeInfo).ObjectiveStore;

        public FilterPair HSOFilter => Scanner.ScopeInfo.Filters.First(z => z.IDString.NamesMatch(FilterInfo.HSO_FILTER_ID));

        public bool SlotAvailable => ObjectiveStore.MountedByPosition.Any(t => t == null);

        public void PrepareShow()
        {
            // The hardware is made safe for low actions before the objective store changes, and
            // again after leaving.
            Scanner.MakeSafeFor(HardwareAction.Low);

            _disableSaveSetting = ObjectiveStore.DisableSaveForTesting;
            // The previous setting is saved first so PrepareHide can restore it, while saving is
            // disabled so the temporary objective does not persist.
            ObjectiveStore.DisableSaveForTesting = true;

            // Add a temporary objective to the first empty slot for testing purposes
            // We do it in such a way that we don't disrupt the setting of the objective used for image capture
            int positionOfObjectiveToReplace = FenteRia.ArrayUtil.FindIndex(ObjectiveStore.MountedByPosition, t => t == null);
            ObjectiveStore.MountedByPosition[positionOfObjectiveToReplace] = _temporaryObjective;
        }

        public void PrepareHide()
        {
            RemoveTemporaryObjective();
            // Restore the temporarily set DisableSaveForTesting property
            ObjectiveStore.DisableSaveForTesting = _disableSaveSetting;

            // Set the objective but don't change it from what the acquisition will use once we leave this window
            Scanner.SetObjectiveFilterAndLctfTruck(LEAVING_OBJECTIVE, LEAVING_EPI_FILTER, Scanner.TunableFilterTruckInfo.TunableFilterPosition);
            Scanner.MakeSafeFor(HardwareAction.Low);
        }

        public ILiveViewTaker<ushort[,]> CreateFlLivewtaker()
        {
            // Set the objectives that will be used - 10x but with turret at HSO FilterPair
            var objective = _temporaryObjective;
            // The temporary objective's name is used with the HSO filter pair and the tunable
            // filter at Normal.
            Scanner.SetObjectiveFilterAndLctfTruck(objective.Name, HSOFilter, TunableFilterPosition.Normal);

            // Move the stage
            StageRegionUtilities.MoveToRegionCenter(Scanner, StageRegionType.StageLevelingFiducialRegion);

            // Initialize for taking HSO images
            var resolution = new AcqResolution(objective, 1);
            var excFilterPair = Scanner.GetExcitedFilterByID(new ExcitedFilterPair(FilterInfo.HSO_FILTER, 0).IDString);
            var exposure = ConfigHelper.StageLevelingExposure;

            return Scanner.FLImageInPlaceTaker(resolution, excFilterPair, exposure, false);
        }

        #region Interaction with Stage Leveling
        public void MakeObjectiveAccessible()
        {
            var index = FenteRia.ArrayUtil.FindIndex(ObjectiveStore.MountedByPosition, t => ReferenceEquals(t, _temporaryObjective));
            Scanner.MakeObjectiveAccessible(index);
        }

        public void MakeEpiFilterAccessible()
        {
            // Move filter turret to HSO position so that we will view the fluorescence source
            var index = (Scanner.ScopeInfo as Scope).FilterStore.MountedByPosition.ToList().FindIndex(z => z != null && z.IDString == HSOFilter.IDString);

            Scanner.MakeEpiFilterAccessible(index);
        }

        #endregion
    }
}
