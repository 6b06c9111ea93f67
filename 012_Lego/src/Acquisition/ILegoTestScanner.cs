namespace Lego.Acquisition
{
    /// <summary>
    /// IScanner methods required by various state checks for calls from ServiceToolController.
    /// </summary>
    public interface ILegoTestScanner
    {
        /// <summary>
        /// Reports state for service-tool checks rather than acting on hardware.
        /// </summary>
        bool WasMakeNominalFocusCalledForTest();
    }

}
