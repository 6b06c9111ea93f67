/*
 * Contract with a single call that moves to the tubing check location.
 */
namespace Lego.Core
{
    public interface ITubingChecker
    {
        void MoveToCheckLocation();
    }
}
