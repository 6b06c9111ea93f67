/*
 * Computes a group box height from its visible children instead of the base preferred size, but
 * only while AutoSize is on. The width, and the case with no visible children, keep the base
 * result.
 */
#nullable disable
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Mango.Widgets
{
  /// <summary>
  /// A group box that sets its own height to include only visible, laid-out children.
  /// </summary>
  public class AutosizingGroupBox : GroupBox
  {
    public override Size GetPreferredSize(Size proposedSize)
    {
      var defaultSize = base.GetPreferredSize(proposedSize);
      if (AutoSize)
      {
        var children = Controls.OfType<Control>()
          .Where(c => c.Visible)
          .ToList();
        if (children.Count() > 0)
        {
          var maxBottom = children.Max(c => c.Bounds.Bottom);
          var maxDepth = children
            .Where(c => c.Bounds.Bottom == maxBottom)
            .Max(c => c.Margin.Bottom);
          // Example: a lowest child bottom of 80, a bottom margin of 6 on that child and a
          // Padding.Bottom of 3 give a height of 89.
          defaultSize.Height = maxBottom + Padding.Bottom + maxDepth;
        }
      }
      return defaultSize;
    }
  }
}
