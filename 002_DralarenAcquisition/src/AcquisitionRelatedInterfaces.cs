/*
 * Declares the shared vocabulary and contracts for a motorized slide-scanning stage, with no state
 * or logic of its own: enums for Z-mechanism, region, filter-truck and orientation states, a plain
 * region struct, and interfaces. ISlideScanner hands out read-only views (IStageInfo,
 * ITunableFilterTruck) next to its command methods. ITestableStage and ITunableFilterTruckControl
 * extend those same views with setters and commands. Loader operations sit in a separate generic
 * interface.
 */
using FenteRia;
using Mango.Data;
using Mango.Serialization;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Dralaren.Acquisition
{
    /// <summary>
    /// Members take implicit values 0 through 11 in declaration order, so inserting one renumbers
    /// every later state; default(ZMechanismStatus) is Engaged, not Unknown.
    /// </summary>
    public enum ZMechanismStatus
    {
        Engaged,
        Disengaged,
        Focusing,
        FarLimit,
        Unknown,
        AboutToDisengage,
        AboutToEngage,
        AtHome,
        Parked,
        ReadyForInstantFocus,
        Repositioning,
        Safe
    }

    /// <summary>
    /// Mutable value type pairing an integer rectangle with a region kind; a default instance holds
    /// an empty Rectangle and Type UserSlide, because that member is 0.
    /// </summary>
    public struct StageRegion
    {
        public Rectangle UserLimits;
        public StageRegionType Type;
    }

    /// <summary>
    /// Values are positional: UserSlide is 0, UserSlideFL aliases it, and UserSlideBF continues
    /// from the alias at 1; likewise Brightfield equals BrightField, and BrightfieldSlide is the
    /// next value. Aliased members share one number, so turning such a value into text gives only
    /// one of the two names, and adding a member mid-list shifts every later value.
    /// </summary>
    public enum StageRegionType
    {
        UserSlide,
        UserSlideFL = UserSlide,
        UserSlideBF,
        BlueFluorescentArtifact,
        RedFluorescentArtifact,
        WhiteReflectiveArtifact,
        FluorescentBeadArtifact,
        AllSlidesOverview,
        AllSlidesLabel,
        AlignmentFiducial,
        LoadPoint,
        UserSlideWFOV,
        UserSlideLabel,
        FlowCellSlide,
        FlowCellLabel,
        StageLevelingMirror,
        AgingChamber,
        AlignmentFiducialReflectiveRegion,
        Artifact,
        Background,
        BrightField,
        Brightfield = BrightField,
        BrightfieldSlide,
        Cassette,
        CoverslipWithMarks,
        CoverslipWithSample,
        ElisaPlate,
        FLUOR_SAMPLE,
        FemtoTip,
        Fiducial,
        FiducialArtifact,
        FirstSlide,
        Fluorescence,
        FluorescenceSlide,
        Inlet,
        LabelRegion,
        LargeSlide,
        LoadPointArtifact,
        LoadPointArtifact2,
        MicroTiterPlate,
        OOBBottom,
        OOBTop,
        Overview,
        PressureChamber,
        Rainbow,
        ReactionChamber,
        ReferenceField,
        Reservoir,
        SampleArea,
        SampleLabel,
        Slide,
        StageLevelingFiducialRegion,
        SteadyStateChamber,
        StimWFOVScanning,
        TubingFreeCheckLimit,
        Undefined,
        WashChamberA,
        WellPlate,
        WfovSlide,
        WhiteLamp,
        eCarrierSlotContainingSlide,
        eMmsWashSlotLabel,
        eScopeSlideMicron
    }

    /// <summary>
    /// Values run 0 through 28 in declaration order with no aliases, so
    /// default(TunableFilterPosition) is tfs_Engaged rather than Unknown.
    /// </summary>
    public enum TunableFilterPosition
    {
        tfs_Engaged,
        tfs_Disengaged,
        tfs_Indeterminate,
        tfs_WideFOV,
        AfterBulb,
        BF1,
        BeforeBulb,
        BetweenCondensorAndStage,
        BetweenStageAndCRU,
        Calibration,
        Clear,
        Colorwheel,
        EmissionSide,
        ExcitationSide,
        FL,
        Home,
        IDLE,
        LCTFPosition,
        Lctf,
        ND6,
        Normal,
        OPEN,
        Reference,
        Spectra,
        Unknown,
        WFOVPosition,
        WideFov,
        Widefield,
        ftp_NonFilter
    }

    /// <summary>
    /// Unknown has value 2, so an unset SlideOrientation reads as Landscape rather than Unknown.
    /// </summary>
    public enum SlideOrientation
    {
        Landscape,  // Long dimension of slide is aligned with stage X
        Portrait,   // Long dimension of slide is aligned with stage Y
        Unknown,    // Pipeline cannot determine if slide is landscape or portrait orientation
        A1ToA2ByA3ToA4
    }

    /// <summary>
    /// SelectedSlideIndex and CurrentFocusRange are nullable, so callers must check HasValue before
    /// reading them.
    /// </summary>
    public interface IStageInfo
    {
        IReadOnlyList<StageRegion> Regions { get; }

        int SlideCapacity { get; }

        int? SelectedSlideIndex { get; }

        Rectangle RegionMotionLimits { get; }

        StageRegion SelectedRegion { get; }

        SlideOrientation Orientation { get; }

        PointD_3D CurrentPosition { get; }

        ZMechanismStatus CurrentZMechStatus { get; }

        Range<double>? CurrentFocusRange { get; }

        bool SlideOnStage { get; }

        PointD_3D Speed { get; }

        PointD_3D Acceleration { get; }
    }

    /// <summary>
    /// Speed and Acceleration are redeclared with setters, hiding the getter-only IStageInfo
    /// members. A single public get/set property on the implementing class satisfies both, while
    /// code holding only an IStageInfo reference cannot assign them.
    /// </summary>
    public interface ITestableStage : IMotorizedStage, IStageInfo, IMangoSerializable, IComplexSetup
    {
        /// <summary>
        /// The attribute sets no error flag, so calls still compile and only raise a warning.
        /// </summary>
        [Obsolete("Use AssignUserCoordinatesForCurrentPosition instead")]
        void MakeCurrentPositionUserOrigin(bool forX, bool forY);
        void AssignUserCoordinatesFromCurrentPosition(PointD userCoord);

        void MakeCurrentPositionHome();
        void SaveToFile(string path);

        PointD_3D Speed { get; set; }
        PointD_3D Acceleration { get; set; }
        PointD_3D Curve { get; set; }
    }

    public interface ITunableFilterTruck
    {
        TunableFilterPosition TunableFilterPosition { get; }
    }

    public interface ITunableFilterTruckControl : ITunableFilterTruck, IMangoSerializable
    {
        void SetTunableFilterPosition(TunableFilterPosition pos);
    }

    /// <summary>
    /// Pairs read-only views of the scope, stage, filter truck and optics coupler with command
    /// methods. Each event is an Action, so a subscriber receives the new band, stage position, int
    /// value or notification as its single argument.
    /// </summary>
    public interface ISlideScanner : IComplexSetup, IDisposable
    {
        event Action<SpectralSegmentBasis> BandSelectedEvent;
        event Action<PointD_3D> StagePositionChangedEvent;
        event Action<int> CassettesPresentChangedEvent;
        event Action<ScopeNotification> ScannerChangedScopeEvent;

        IMicroscopeInfo ScopeInfo { get; }
        IStageInfo StageInfo { get; }
        ITunableFilterTruck TunableFilterTruckInfo { get; }
        IOpticsCoupler OpticsCouplerInfo { get; }
        WhiteReferenceStore WhiteReferenceStore { get; }
        FluorescenceReferenceStore FluorescenceReferenceStore { get; }
        bool HasLoader { get; }
        void AfterHardwareInitialized();

        double EstimatedAcquisitionTimeMs(IEnumerable<SpectralSegmentBasis> rules, SpectralSegmentBasis autoFocusBand, int bitDepth);

        SpectralSegmentBasis GetCurrentBand();
        void SetBand(SpectralSegmentBasis band);

        void SetObjectiveFilterAndLctfTruck(string objName, FilterPair pair, TunableFilterPosition position);

        SizeD Get_MPP(string ObjectiveName);

        void ExerciseFilterIfNeeded();
        void LoadMaterialToStage(int cassetteIndex, int slotIndex);
        void UnloadMaterialFromStage(int cassetteIndex, int slotIndex);

        void SetTransLampState(LampState state);
        void SetTransLampBrightness(int driveLevel);
        void SetupForImagingMode(EImagingMode mode);

        void SetFLShutterState(ShutterState state);
        void MoveToRegionCenter(int regionIndex);
        bool PointIsWithinUserLimits(PointD p);
        void MoveToZ(double z);
        void MoveToXY(PointD xy);
        void MoveToXYZ(PointD_3D xyz);
        void MakeCurrentZPositionNominal();

        void MakeSafeFor(HardwareAction action);
    }

    /// <summary>
    /// Does not inherit ISlideScanner, so a class implements both to offer loading. The class
    /// constraint limits TMaterial to reference types.
    /// </summary>
    public interface ISlideScannerWithLoader<TMaterial> where TMaterial : class
    {
        ILoaderInfo<TMaterial> LoaderInfo { get; }
        IManualArmMechanism ManualArmMechanism { get; }

        void MapMaterialsInCassette(int cassetteIndex);
        void ScanBarcodesInCassette(int cassetteIndex);

        /// <summary>
        /// Just check for material presence in the specified cassette slot.
        /// </summary>
        bool ReinventoryAndCheckForMaterialPresence(int cassetteIndex, int slotIndex);
    }
}
