/*
 * Lists a fixed palette of twelve colours for composite display. Lime is labelled "Green" and the
 * Orange value "Old Gold". Every other item gets its text from the base combo box.
 */
namespace Mango.Views
{
using System.Drawing;
using Mango.Widgets;

    public class CompositeColorComboBox : CustomColorComboBox
    {
        public static object[] CompositeColors
        {
            // A new array is built on each read, so a caller that changes its array does not
            // affect others.
            get { return new object[] { Color.Red, Color.Lime, Color.Blue, Color.Yellow, Orange, Color.Cyan, Color.Magenta, Color.Brown, Color.Pink, Color.Gray, Color.Black, Color.White }; }
        }

        protected override bool GetColorAndText(object item, out Color color, out string text)
        {
            if (item is Color)
            {
                color = (Color)item;
                // The match is by Name, so only the named Lime colour qualifies. A Color built
                // from the same ARGB numbers does not match.
                if (((Color)item).Name.Equals("Lime"))
                {
                    // Lime is labeled green.
                    text = "Green";
                    return true;
                }
                else if (color.Equals(Orange))
                {
                    text = "Old Gold";
                    return true;
                }
            }
            return base.GetColorAndText(item, out color, out text);
        }
    }
}
