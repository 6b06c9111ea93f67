/*
 * Lists the editor views and panels as named values, with no behaviour of its own.
 */
using System.Windows;
using Mango.WPFWidgets;

namespace Lego.Widgets
{
    /// <summary>
    /// Members use default numbering from zero in declaration order, so inserting or reordering a
    /// member shifts the numeric value of every member after it wherever the value is stored or
    /// compared as an integer.
    /// </summary>
    public enum EditorType
    {
        Home,
        HardwareSetup,
        StageCoords,
        ObjectiveMag,
        ObjectiveOffset,
        CamRotation,
        CondenserAlignment,
        SysConfTests,
        NominalFocus,
        HsoCalibration,
        OpticalResolution,
        FineMagAdjustment,
        WedgeCorrection,
        StageLeveling,
        RoboticsCalibration,
        PressureCheck,
        PumpPortTest,
        PhenoCyclerConfidenceTest,
        FluidicsDoorTest,
        WeightStationTare,
        LeakDetection,
        Dashboard,
        Protocol,
        ScanSlides,
        CODEXDashboard,
        CODEXScan,
        TestFeaturePage,
        StatusPanel,
        ScanExposure,
        GetReadySafetyCheck,
        GetReadyV1SafetyCheck,
        BlankFlowCellSafetyCheck,
        SampleFlowCellSafetyCheck,
        TubingCheckSafetyCheck,
        SampleValidationPos1SafetyCheck,
        SampleValidationPos2SafetyCheck

    };
}
