using System;
using System.Drawing;
using System.Windows.Forms;

namespace Mango.Views
{
    /// <summary>
    /// One row of the component tool: a colour swatch, a check box that shows or hides the
    /// component, and a slider for the component's scale window factor (0.01 to 2.00). Each
    /// control raises its event with this tool as the sender.
    /// </summary>
    public class VisualUnmixAdjustmentTool : UserControl
    {
        private const decimal k_trackBarScale = 100m;

        private readonly Panel colorPanel = new Panel();
        private readonly CheckBox componentCheckBox = new CheckBox();
        private readonly TrackBar windowTrackBar = new TrackBar();
        private bool m_updating;

        public VisualUnmixAdjustmentTool(ComponentLayerInfo info)
        {
            ComponentLayerInfo = info;

            colorPanel.Size = new Size(16, 16);
            colorPanel.Margin = new Padding(3, 6, 3, 3);
            colorPanel.BorderStyle = BorderStyle.FixedSingle;
            colorPanel.BackColor = Color.FromArgb(255, info.AlternateColor);
            colorPanel.Cursor = Cursors.Hand;
            colorPanel.Click += OnColorPanelClick;

            componentCheckBox.Text = info.Name;
            componentCheckBox.AutoSize = true;
            componentCheckBox.Checked = info.Visible;
            componentCheckBox.CheckedChanged += OnCheckedChanged;

            windowTrackBar.Minimum = 1;
            windowTrackBar.Maximum = 200;
            windowTrackBar.TickFrequency = 25;
            windowTrackBar.Value = 100;
            windowTrackBar.Width = 120;
            windowTrackBar.ValueChanged += OnTrackBarValueChanged;

            var layout = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Dock = DockStyle.Fill };
            layout.Controls.Add(colorPanel);
            layout.Controls.Add(componentCheckBox);
            layout.Controls.Add(windowTrackBar);
            Controls.Add(layout);
        }

        /// <summary>Raised with the component index and the colour the user picked.</summary>
        public event Action<int, Color> ColorChangedEvent;

        public event EventHandler CheckBoxChangedEvent;

        public event EventHandler TrackBarValueChangedEvent;

        public ComponentLayerInfo ComponentLayerInfo { get; private set; }

        /// <summary>Position of the component in the settings' full component list.</summary>
        public int ComponentIndex { get; set; }

        public bool IsComponentCheckBoxChecked
        {
            get { return componentCheckBox.Checked; }
        }

        public decimal GetWindowFactor()
        {
            return windowTrackBar.Value / k_trackBarScale;
        }

        /// <summary>
        /// Shows the settings' state of the component at index without raising events.
        /// </summary>
        public void UpdateToSettings(CompositeImageViewSettings settings, int index)
        {
            m_updating = true;
            try
            {
                ComponentLayerInfo info = settings.GetComponentLayerInfo()[index];
                componentCheckBox.Checked = info.Visible;
                colorPanel.BackColor = Color.FromArgb(255, info.AlternateColor);
                decimal[] factors = settings.ScaleWindowFactor;
                if (factors != null && index < factors.Length)
                {
                    int value = (int)Math.Round(factors[index] * k_trackBarScale);
                    windowTrackBar.Value = Math.Max(windowTrackBar.Minimum, Math.Min(windowTrackBar.Maximum, value));
                }
            }
            finally
            {
                m_updating = false;
            }
        }

        private void OnColorPanelClick(object sender, EventArgs e)
        {
            using (var dialog = new ColorDialog { Color = colorPanel.BackColor })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                colorPanel.BackColor = dialog.Color;
                if (ColorChangedEvent != null)
                    ColorChangedEvent(ComponentIndex, dialog.Color);
            }
        }

        private void OnCheckedChanged(object sender, EventArgs e)
        {
            if (!m_updating && CheckBoxChangedEvent != null)
                CheckBoxChangedEvent(this, e);
        }

        private void OnTrackBarValueChanged(object sender, EventArgs e)
        {
            if (!m_updating && TrackBarValueChangedEvent != null)
                TrackBarValueChangedEvent(this, e);
        }
    }
}
