/*
 * Lets the user recolor components. The constructor takes parallel lists of colors and component
 * names and lays out one row per name: a label next to a button filled with that component's
 * color. Clicking a button opens a color picker. On OK, the chosen color goes both onto the button
 * and back into ComponentColors at that row's index. That list is the caller's own object, so the
 * caller sees the new colors directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Mango.Views
{
    public partial class ChangeFalseColorsDialog : Form
    {
        public ChangeFalseColorsDialog()
        {
            InitializeComponent();
        }

        public ChangeFalseColorsDialog(List<Color> componentColors, List<String> componentsInUse)
            : this()
        {
            this.ComponentColors = componentColors;
            this.ComponentsInUse = componentsInUse;
            // With no names, no rows are built and the layout keeps its designer defaults of two
            // empty rows.
            if (ComponentsInUse != null)
            {
                BuildColorRows();
            }
        }
        #region "Properties"
        public List<Color> ComponentColors { get; set; }
        private List<String> ComponentsInUse { get; set; }
        #endregion
        #region "Private Methods"
        private void BuildColorRows()
        {
            // ComponentColors must have at least as many entries as ComponentsInUse; otherwise
            // indexing it below throws.
            m_colorLayout.RowCount = ComponentsInUse.Count;
            for (Int32 i = 0; i < ComponentsInUse.Count; ++i)
            {
                Label componentLabel = new Label();
                componentLabel.Text = ComponentsInUse[i];
                // Control names come from the component name, e.g. "Red.ColorLabel" and
                // "Red.ColorButton".
                componentLabel.Name = ComponentsInUse[i] + ".ColorLabel";
                componentLabel.TextAlign = ContentAlignment.MiddleCenter;
                Button colorButton = new Button();
                colorButton.Text = String.Empty;
                colorButton.BackColor = ComponentColors[i];
                colorButton.Name = ComponentsInUse[i] + ".ColorButton";
                colorButton.Click += new EventHandler(m_colorButton_Click);
                // The row index is kept in Tag so the one shared click handler knows which entry
                // of ComponentColors to overwrite.
                colorButton.Tag = i;
                colorButton.TextAlign = ContentAlignment.MiddleCenter;
                m_colorLayout.Controls.Add(componentLabel, 0, i);
                m_colorLayout.Controls.Add(colorButton, 1, i);
            }
        }

        void m_colorButton_Click(object sender, EventArgs e)
        {
            using (ColorDialog cd = new ColorDialog())
            {
                // On cancel, both the button and the list keep their old color.
                if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Button senderButton = (Button)sender;
                    senderButton.BackColor = cd.Color;
                    this.ComponentColors[(Int32)senderButton.Tag] = senderButton.BackColor;
                }
            }
        }
        #endregion
    }
}
