/*
 * Declares a progress-reporting instrument task that exposes its resulting slide overview.
 */
using Mango.Data;
using Lego.Data;

namespace Lego.Acquisition
{
    public interface IOverviewAcquirerBF : IInstrumentTaskWithProgress 
    {
        SlideOverview SlideOverview { get; }
    }
}
