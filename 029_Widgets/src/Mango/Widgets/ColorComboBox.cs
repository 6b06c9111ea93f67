/*
 * Draws a drop-down list whose items are colours or colour names, each shown as a filled swatch
 * with optional text. GetColorAndText turns any item into a colour and a label. Drawing,
 * SelectedColor and IndexOfColor all use it, so a subclass that overrides it changes all three.
 * The constructor switches on owner drawing, without which OnDrawItem would not be called.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Mango.Widgets
{
  public class CustomColorComboBox : ComboBox
  {
    /// <summary>An old-gold colour with no known-colour name, for subclasses' colour lists.</summary>
    protected static readonly Color Orange = Color.FromArgb(207, 181, 59);
    private bool showNames;
    private string defaultName;
    private System.ComponentModel.IContainer components;

    public CustomColorComboBox()
    {
      InitializeComponent();
      ShowNames = true;
      DefaultName = string.Empty;
    }

    public bool ShowNames
    {
      get { return showNames; }
      set { showNames = value; }
    }

    public string DefaultName
    {
      get { return defaultName; }
      set { defaultName = value; }
    }

    /// <summary>
    /// Gets the color of the currently selected item. Returns false if the selected
    /// item is not a color.
    /// </summary>
    public bool SelectedColor(out Color color)
    {
      string text;
      return GetColorAndText(SelectedItem, out color, out text);
    }

    /// <summary>
    /// Matches by ARGB value rather than by Color equality, so a named Color.Red and
    /// Color.FromArgb(255, 0, 0) find the same item. Returns -1 when no item matches.
    /// </summary>
    public int IndexOfColor(Color color)
    {
      var argb = color.ToArgb();
      for (int i = 0; i < Items.Count; ++i)
      {
        Color c;
        string text;
        if (GetColorAndText(Items[i], out c, out text) && c.ToArgb() == argb)
          return i;
      }
      return -1;
    }

    protected override void OnDrawItem(DrawItemEventArgs e)
    {
      base.OnDrawItem(e);
      const int leftGap = 2;
      // An index of -1 means there is no item to draw, so nothing is painted.
      if (e.Index == -1) return;
      ClearBackground(e);
      Color color = BackgroundColor(e);
      object item = Items[e.Index];
      string text;
      bool isColor = GetColorAndText(item, out color, out text);
      var ignoreNames = isColor && !showNames;
      // Non-colour items get no swatch, and colours shown without names fill the width less 4.
      // Named colours get a swatch twice the row height, for example 32 pixels for a 16-pixel row.
      var colorWidth = !isColor ? 0 : ignoreNames ? e.Bounds.Width - 4 : e.Bounds.Height * 2;
      // Color
      var colorRectangle = new Rectangle(leftGap, e.Bounds.Top + 2, colorWidth,
        e.Bounds.Height - 4);
      using var brush = new SolidBrush(color);
      e.Graphics.FillRectangle(brush, colorRectangle);
      if (ignoreNames)
        return;
      // String
      var textRectangle = new Rectangle(
        e.Bounds.X + colorWidth + leftGap,
        e.Bounds.Y,
        e.Bounds.Width - colorWidth - leftGap,
        e.Bounds.Height);
      using var textBrush = new SolidBrush(ForeColor);
      e.Graphics.DrawString(text, Font, textBrush, textRectangle);
    }

    protected virtual bool GetColorAndText(object item, out Color color, out string text)
    {
      if (item == null)
      {
        text = null;
        color = Color.FromArgb(0, 0, 0, 0);
        return false;
      }
      if (item is Color)
      {
        color = (Color) item;
        text = color.ToKnownColor() != 0
          ? color.Name
          : defaultName;
      }
      else
      {
        text = item.ToString();
        // Color.FromName yields alpha 0 for unknown names, so such strings count as not being
        // colours, and so does Transparent.
        color = Color.FromName(text);
        if (color.A == 0)
          return false;
      }
      return true;
    }

    private void ClearBackground(DrawItemEventArgs e)
    {
      using var brush = new SolidBrush(BackgroundColor(e));
      e.Graphics.FillRectangle(brush, e.Bounds);
    }

    private Color BackgroundColor(DrawItemEventArgs e)
    {
      // The edit portion uses the control's own BackColor, while list rows use the state colour so
      // that selected rows show highlighted.
      return (e.State & DrawItemState.ComboBoxEdit) != 0 ? this.BackColor : e.BackColor;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      this.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
    }
  }
}
