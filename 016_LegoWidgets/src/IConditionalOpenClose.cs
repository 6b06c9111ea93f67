/*
 * A view model implements this to let its host check whether it may open or close, and to prepare
 * before being shown or hidden.
 */
namespace Lego.Widgets
{
    public interface IConditionalOpenClose
    {
        bool AbleToClose { get; }
        bool AbleToOpen { get; }

        void PrepareToShow();
        void PrepareToHide();
    }
}
