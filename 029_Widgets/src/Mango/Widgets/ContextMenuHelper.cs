/*
 * Empties a context menu strip, then disposes each removed item from a copy, which is taken
 * because Clear empties the live collection.
 */
using System.Linq;
using System.Windows.Forms;

namespace Mango.Widgets
{
  public static class ContextMenuHelper
  {
    public static void DisposeAndClearItems(this ContextMenuStrip strip)
    {
      var items = strip.Items.Cast<ToolStripItem>().ToList();
      strip.Items.Clear();
      foreach (var item in items)
        item.Dispose();
    }
  }
}
