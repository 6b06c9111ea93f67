using System.Windows.Forms;

namespace Mango.Widgets
{
  /// <summary>
  /// Sets a Cursor for a parent that can show curtain waiting etc.
  /// Use with using() { .. } so that Dispose() is called at the end of
  /// the using block.
  /// </summary>
  public class CursorSetter : System.IDisposable
  {
    private Form parent;

    public CursorSetter(Form parent, Cursor cursor)
    {
      this.parent = parent;
      // The cursor stays set until Dispose puts it back to the default cursor, not to the cursor
      // the form had before.
      parent.Cursor = cursor;
    }

    public void Dispose()
    {
      this.parent.Cursor = Cursors.Default;
    }
  }
}
