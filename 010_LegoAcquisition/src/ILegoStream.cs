/*
 * Declares a stream that is set up, started, then stopped in two steps.
 */
namespace Lego.Acquisition
{
    public interface ILegoStream
    {
        void SetupForAcquisition();

        void Start();
        void RequestStop();
        void WaitForStopComplete();
    }
}
