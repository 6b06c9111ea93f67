// Lookup for the texts this part refers to by number (task names, messages, objective keys). The
// texts themselves are not in the repo: each number gives a stable, distinct placeholder.

namespace Lego.Acquisition
{
    internal static class StringTable
    {
        internal static string aw(int id)
        {
            return "s" + id;
        }
    }
}
