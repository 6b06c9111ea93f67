/*
 * Names three email task kinds, with implicit values 0 to 2.
 */
namespace Lego.Core
{
    public enum EmailTaskType
    {
        StartCycle,
        ImagingComplete,
        PostProcessingComplete
    }
}
