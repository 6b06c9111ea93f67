using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using FenteRia;

namespace Mango.Widgets
{
  public static class ControlExtensions
  {
    public static void InvokeOrRun(this Control c, Action action)
    {
      // With no handle or a null control, the action runs directly on the calling thread.
      if (c != null && c.InvokeRequired)
      {
        // Exceptions may occur here if the Control is being destroyed when the Action is invoked.
        c.Invoke(new Action(() =>
          {
            try
            {
              action();
            }
            catch (Exception e)
            {
              Log.TraceError("Mango.Widgets.ControlExtensions.InvokeOrRun()", e);
              throw;
            }
          }
        ));
      }
      else
      {
        action();
      }
    }

    public static bool IsActive(this Control ctrl)
    {
      if (ctrl != null && ctrl.Parent != null)
      {
        // Walks up the parents until the first Form is found and compares it with the active form.
        Form form = ctrl.Parent as Form;
        while (form != null)
        {
          return Form.ActiveForm == form;
        }
        return ctrl.Parent.IsActive();
      }
      return false;
    }

    public static Form ParentForm(this Control ctrl)
    {
      var c = ctrl;
      while (c != null && !(c is Form))
      {
        c = c.Parent;
      }
      // Returns null when the control is not inside a Form.
      return (Form) c;
    }

    /// <summary>
    /// Disables or enables all of the children of a control recursively. If the Control
    /// itself has the same name as one of the strings on targetNames, it is enabled
    /// and its chidren are enabled as well. Any control that returns true is enabled.
    /// Return true if the control contains a control named on targetNames.
    /// </summary>
    public static bool DisableIfDoesNotContain(this Control ctrl, System.Collections.Generic.ICollection<string> targetNames)
    {
      if (targetNames.Contains(ctrl.Name))
      {
        ctrl.Enabled = true;
        EnableChildren(ctrl, true);
        return true;
      }
      bool result = false;
      foreach (Control child in ctrl.Controls)
      {
        // Every child is visited even after a match, so each branch is enabled or disabled.
        result |= child.DisableIfDoesNotContain(targetNames);
      }
      ctrl.Enabled = result;
      return result;
    }

    public static void EnableChildren(this Control ctrl, bool value)
    {
      ctrl.Enabled = value;
      foreach (Control childCtrl in ctrl.Controls)
      {
        childCtrl.EnableChildren(value);
      }
    }

    public static void ExtendToBottomRightOfParent(this Control child)
    {
      var parent = child.Parent;
      var clientSize = parent.ClientSize;
      // Inside a TableLayoutPanel the child fills its own cell rather than the whole client area.
      if (parent is TableLayoutPanel)
      {
        try
        {
          clientSize = getCellSize((TableLayoutPanel)parent, child);
        }
        catch (IndexOutOfRangeException)
        {
          // We may get an index out of range exception when we are
          // quitting the application.
          return;
        }
      }
      // Example: client height 200, padding 5, top 30, margin 3 gives a height of 162.
      var height = clientSize.Height - parent.Padding.Bottom - child.Location.Y;
      height -= child.Margin.Bottom;
      var width = clientSize.Width - parent.Padding.Right - child.Location.X;
      width -= child.Margin.Right;
      child.Size = new Size(width, height);
    }

    private static Size getCellSize(TableLayoutPanel parent, Control child)
    {
      var height = parent.GetRowHeights()[parent.GetRow(child)];
      return new Size(parent.GetColumnWidths()[parent.GetColumn(child)], height);
    }

    public static void SetDoubleBuffered(this Control c)
    {
      // See http://stackoverflow.com/questions/1372757/can-double-buffering-be-set-
      //  as-a-global-property-for-net-6-0-applications
      if (SystemInformation.TerminalServerSession) return;
      // DoubleBuffered is protected, so it is set through reflection.
      PropertyInfo pi = typeof(Control).GetProperty(
          "DoubleBuffered",
          BindingFlags.NonPublic | BindingFlags.Instance
      );
      pi.SetValue(c, true, null);
    }
  }
}
