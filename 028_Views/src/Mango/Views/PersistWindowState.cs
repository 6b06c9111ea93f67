/*
 * Saves a form's normal-state position, size and window state to a configuration preference when
 * the form closes, and applies them again when it loads. Assigning Parent hooks the form's events:
 * Resize and Move keep the cached values current, Closing writes them and Load reads them back.
 * Activated and restore both use the same on-screen test, so a window saved on a screen that is
 * gone is not placed out of reach.
 */
namespace Mango.Views
{
  using System;
  using System.Windows.Forms;
  using System.Drawing;
  using System.ComponentModel;
  using FenteRia;

  public class PersistWindowState : Component
  {
    private Form m_parent;
    private string m_preference;
    private int m_xLoc;
    private int m_yLoc;
    private int m_width;
    private int m_height;
    private FormWindowState m_state;
    private bool m_allowSaveMinimized = false;

    //-------------------------------------------------------------------
    public PersistWindowState()
    {
    }

    //-------------------------------------------------------------------
    public Form Parent
    {
      get { return m_parent; }
      // Assigning Parent subscribes these handlers and seeds the cached size from the form, so a
      // form that is never resized still saves its real size.
      set
      {
        m_parent = value;
        m_parent.Closing += save;
        m_parent.Resize += saveSize;
        m_parent.Move += saveLocation;
        m_parent.Load += restore;
        m_parent.Activated += onActivated;
        m_width = m_parent.Width;
        m_height = m_parent.Height;
        // The default preference key comes from the form's runtime type, so each form class keeps
        // its own entry. Set PreferenceName after Parent, or this line overwrites it.
        this.PreferenceName = value.GetType().ToString() + ".WindowState";
      }
    }

    //-------------------------------------------------------------------
    public string PreferenceName
    {
      get { return m_preference; }
      set { m_preference = value; }
    }

    //-------------------------------------------------------------------
    public bool AllowSaveMinimized
    {
      set { m_allowSaveMinimized = value; }
    }

    //-------------------------------------------------------------------
    private void onActivated(object s, EventArgs e)
    {
      // A minimized window is skipped. Otherwise, a window whose top-left corner is off every
      // screen is moved to a fixed desktop point so the user can reach it.
      if (m_parent.WindowState != FormWindowState.Minimized)
      {
        if (false == IsFullyOnScreen())
        {
          m_parent.SetDesktopLocation(100, 100);
        }
      }
    }

    //-------------------------------------------------------------------
    private bool IsFullyOnScreen()
    {
      // When the window is maximized or minimized, the test uses RestoreBounds so it checks where
      // the window would return to.
      var xLoc = (m_parent.WindowState == FormWindowState.Normal) ? m_parent.Left : m_parent.RestoreBounds.X;
      var yLoc = (m_parent.WindowState == FormWindowState.Normal) ? m_parent.Top : m_parent.RestoreBounds.Y;

      return IsWithinABound(new Point(xLoc, yLoc));
    }

    //-------------------------------------------------------------------
    private void saveSize(object s, EventArgs e)
    {
      // Only the Normal-state size is kept, so maximizing does not replace the size the window
      // restores to.
      if (FormWindowState.Normal == m_parent.WindowState)
      {
        m_width = m_parent.Width;
        m_height = m_parent.Height;
      }
    }

    //-------------------------------------------------------------------
    private void saveLocation(object s, EventArgs e)
    {
      if (FormWindowState.Normal == m_parent.WindowState)
      {
        m_xLoc = m_parent.Left;
        m_yLoc = m_parent.Top;
      }

      // The state is recorded on every move, except Minimized unless AllowSaveMinimized is set,
      // while the position only changes in Normal state.
      if (m_allowSaveMinimized || FormWindowState.Minimized != m_parent.WindowState)
      {
        m_state = m_parent.WindowState;
      }
    }

    //-------------------------------------------------------------------
    private void save(object s, CancelEventArgs e)
    {
      save();
    }

    //-------------------------------------------------------------------
    private void save()
    {
      // The preference is stored as five comma-separated integers: x, y, width, height and the
      // numeric FormWindowState. The restore handler reads them back in that order.
      string coordinates = string.Format("{0},{1},{2},{3},{4}", m_xLoc, m_yLoc, m_width, m_height, (int)m_state);

      ConfigUtils.Set(m_preference, coordinates);
    }

    //-------------------------------------------------------------------
    private void restore(object s, EventArgs e)
    {
      string coordinates = ConfigUtils.Get(m_preference, string.Empty);

      if (false == string.IsNullOrEmpty(coordinates))
      {
        // A stored value with fewer than five fields, or with a field that is not an integer,
        // makes the split or parse below throw.
        var values = coordinates.Split(new char[] { ',' });

        int x = int.Parse(values[0]);
        int y = int.Parse(values[1]);
        int w = int.Parse(values[2]);
        int h = int.Parse(values[3]);
        FormWindowState state = (FormWindowState)int.Parse(values[4]);

        // Saved values are applied only if the saved corner lands on some screen. Otherwise the
        // form keeps its designer position and size.
        if (IsWithinABound(new Point(x, y)))
        {
          m_parent.Location = new Point(x, y);
          m_parent.Size = new Size(w, h);
          m_parent.WindowState = state;
        }
      }
    }

    //-------------------------------------------------------------------
    private bool IsWithinABound(Point p)
    {
      // The tested point lies 50 pixels right of and below the corner. For example, a window at
      // (-40, 10) is tested at (10, 60), so it counts as on-screen when a working area contains
      // that point, even though its corner is off the edge.
      int fidge = 50;
      var finalPoint = new Point(p.X + fidge, p.Y + fidge);
      var allScreens = Screen.AllScreens;

      foreach (var s in allScreens)
      {
        if (s.WorkingArea.Contains(finalPoint))
        {
          return true;
        }
      }

      return false;
    }
  }
}
