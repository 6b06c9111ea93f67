/*
 * Helpers for WinForms combo boxes and forms that refill items, restore a selection by text, and
 * set the enabled state or the position. The combo box helpers do nothing for a null box.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Mango.Widgets
{
  public static class ComboBoxExtensions
  {
    public static void RefillAndKeepSelectionOrFirst(this ComboBox box, object[] newItems)
    {
      box.refillAndKeepSelection(newItems, selectFirstIfNotFound: true);
    }

    public static void RefillAndKeepSelection(this ComboBox box, object[] newItems)
    {
      box.refillAndKeepSelection(newItems, selectFirstIfNotFound: false);
    }

    private static void refillAndKeepSelection(this ComboBox c, object[] items, bool selectFirstIfNotFound)
    {
      if (c == null)
        return;
      // The text is read before Clear, which drops the selection, and is then looked up again
      // among the new items.
      var oldSelection = c.Text;
      c.Items.Clear();
      foreach (var item in items)
        c.Items.Add(item);
      c.SelectText(oldSelection, selectFirstIfNotFound);
    }

    public static void SelectTextOrFirst(this ComboBox box, string text)
    {
      box.SelectText(text, selectFirstIfNotFound: true);
    }

    public static void SelectText(this ComboBox box, string text)
    {
      box.SelectText(text, selectFirstIfNotFound: false);
    }

    private static void SelectText(this ComboBox c, string text, bool selectFirstIfNotFound)
    {
      // FindStringExact ignores case, and an empty list gives -1 without searching.
      var newSelectionIndex = c != null && c.Items.Count > 0 ? c.FindStringExact(text) : -1;
      if (newSelectionIndex < 0)
      {
        if (selectFirstIfNotFound)
          c.SelectFirst();
      }
      else
      {
        c.SelectedIndex = newSelectionIndex;
      }
    }

    public static void SelectFirst(this ComboBox box)
    {
      if (box != null && box.Items.Count > 0)
      {
        box.SelectedIndex = 0;
      }
    }

    public static void EnableIfNotEmpty(this ComboBox box)
    {
      if (box != null)
      {
        box.Enabled = box.Items.Count > 0;
      }
    }

    public static void RightAlignWithControl(this Form form, Control control)
    {
      var point = control.PointToScreen(new Point(0, 0));
      // Example: a 300-wide form and a 100-wide control at screen x 500 put the form at x 300, so
      // both right edges meet at 600. The Manual start position keeps this Location when the form
      // is shown.
      var newPosition = form.Size.Width - control.Size.Width;
      form.StartPosition = FormStartPosition.Manual;
      form.Location = new Point(point.X - newPosition, point.Y);
    }
  }
}
