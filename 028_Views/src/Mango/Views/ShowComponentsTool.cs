/*
 * Hosts a panel of per-component controls for a composite image view: a scaling tool, a color
 * tool, and one adjustment widget for each editable component layer, stacked in a single-column
 * table. Assigning Settings passes the settings to the two fixed tools and stores the composite
 * settings. It rebuilds the widgets when the component set or the composite settings object
 * changes, then syncs every widget to the settings. Widget events write visibility, window factors
 * or colors back into the shared composite settings, and all but the color-change handler then
 * raise ToolSettingsChangedEvent so the owner can react.
 */
using FenteRia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Mango.Data;

namespace Mango.Views
{
    public class ShowComponentsTool : UserControl
    {
        /// <summary>
        /// Maps each editable component layer to its position in the full layer list of the
        /// composite settings, with keys ordered by NameComparer2; the values, not the dictionary
        /// order, are what index ScaleWindowFactor and the layer list.
        /// </summary>
        private SortedDictionary<ComponentLayerInfo, int> componentIndices;

        private CompositeImageViewSettings settings;

        private IContainer components;

        private GroupBox componentsGroupBox;

        private TableLayoutPanel componentsTableLayoutPanel;

        /// <summary>
        /// Created once and reused across rebuilds; clearing the table removes it from the panel
        /// without disposing it, and CreateComponentWidgets adds it back.
        /// </summary>
        private ComponentScalingTool scalingTool = new ComponentScalingTool();

        private ComponentColorTool colorTool = new ComponentColorTool();

        /// <summary>
        /// Holds the per-component widgets currently in the table so the next rebuild can
        /// unsubscribe and dispose them.
        /// </summary>
        private List<VisualUnmixAdjustmentTool> adjustmentTools = new List<VisualUnmixAdjustmentTool>();

        public ShowComponentsTool()
        {
            InitializeComponent();
            // Subscribing happens once here because the scaling and color tools outlive every
            // rebuild.
            SubscribeToToolEvents();
        }

        public ImageViewSettings Settings
        {
            set
            {
                // Compared by reference against the stored settings before SetCompositeSettings
                // replaces them, so this tells whether a different composite settings object is
                // arriving.
                bool compositeChanged = (object)(CompositeImageViewSettings)value.GetForType(ImageViewType.EImageView_Composite) != CompositeSettings;
                scalingTool.ImageViewSettings = value;
                colorTool.ImageViewSettings = value;
                SetCompositeSettings((CompositeImageViewSettings)value.CompositeViewSettings);
                SortedDictionary<ComponentLayerInfo, int> sortedDictionary = BuildComponentIndices(CompositeSettings);
                // A null index map means widgets were never built, which forces a build on the
                // first assignment.
                bool componentsChanged = componentIndices == null || !sortedDictionary.Keys.SequenceEqualSafe(componentIndices.Keys);
                // Because & binds tighter than |, this reads (ScaleWindowFactor != null &
                // compositeChanged) | componentsChanged: a changed component list always rebuilds,
                // while a new settings object rebuilds only when it carries window factors.
                if (CompositeSettings.ScaleWindowFactor != null & compositeChanged | componentsChanged)
                {
                    RebuildComponentWidgets();
                }

                // Runs even without a rebuild so existing widgets pick up values from the new
                // settings.
                UpdateWidgetsToSettings();
            }
        }

        public void RebuildComponentWidgets()
        {
            // Without composite settings there are no layers to list, so the current widgets are
            // left in place.
            if (CompositeSettings == null)
            {
                return;
            }

            // Layout is suspended so removing and adding many controls costs one layout pass at
            // ResumeLayout.
            componentsTableLayoutPanel.SuspendLayout();
            ClearComponentWidgets();
            CreateComponentWidgets();
            UpdateWidgetsToSettings();
            componentsTableLayoutPanel.ResumeLayout();
        }

        private CompositeImageViewSettings CompositeSettings => settings;

        private void SetCompositeSettings(CompositeImageViewSettings compositeImageViewSettings)
        {
            settings = compositeImageViewSettings;
        }

        public event Action ToolSettingsChangedEvent;

        private void SubscribeToToolEvents()
        {
            scalingTool.ToolSettingsChangedEvent += OnScalingToolSettingsChanged;
            colorTool.ToolSettingsChangedEvent += new Action(OnColorToolSettingsChanged);
        }

        private void OnComponentCheckBoxChanged(object sender, EventArgs e)
        {
            // The sender is the adjustment widget itself, as wired in CreateComponentWidgets.
            VisualUnmixAdjustmentTool visualUnmixAdjustmentTool = (VisualUnmixAdjustmentTool)sender;
            CompositeSettings.SetComponentVisibility(visualUnmixAdjustmentTool.ComponentLayerInfo, visualUnmixAdjustmentTool.IsComponentCheckBoxChecked);
            RaiseToolSettingsChanged();
        }

        private void RaiseToolSettingsChanged()
        {
            if (ToolSettingsChangedEvent != null)
            {
                ToolSettingsChangedEvent();
            }
        }

        private void OnTrackBarValueChanged(object sender, EventArgs e)
        {
            VisualUnmixAdjustmentTool visualUnmixAdjustmentTool = (VisualUnmixAdjustmentTool)sender;
            ComponentLayerInfo componentLayerInfo = visualUnmixAdjustmentTool.ComponentLayerInfo;
            // The widget's layer must be a key of componentIndices; this holds while the widgets
            // and the map are built together in CreateComponentWidgets.
            int index = componentIndices[componentLayerInfo];
            decimal[] scaleWindowFactor = CompositeSettings.ScaleWindowFactor;
            scaleWindowFactor[index] = visualUnmixAdjustmentTool.GetWindowFactor();
            // The edited array is assigned back through the property so the settings object's
            // setter runs with the new values.
            CompositeSettings.ScaleWindowFactor = scaleWindowFactor;
            RaiseToolSettingsChanged();
        }

        private void OnColorToolSettingsChanged()
        {
            UpdateWidgetsToSettings();
            RaiseToolSettingsChanged();
        }

        private void OnScalingToolSettingsChanged()
        {
            UpdateWidgetsToSettings();
            RaiseToolSettingsChanged();
        }

        /// <summary>
        /// Each widget receives the whole composite settings plus its index into the full layer
        /// list and reads its own values from there; before any widgets exist the loop does
        /// nothing.
        /// </summary>
        private void UpdateWidgetsToSettings()
        {
            componentsTableLayoutPanel.SuspendLayout();
            foreach (VisualUnmixAdjustmentTool item in adjustmentTools)
            {
                int index = componentIndices[item.ComponentLayerInfo];
                item.UpdateToSettings(CompositeSettings, index);
            }

            componentsTableLayoutPanel.ResumeLayout();
        }

        private void ClearComponentWidgets()
        {
            // Clearing the table also detaches the scaling and color tools, which are reused
            // rather than disposed.
            componentsTableLayoutPanel.Controls.Clear();
            foreach (VisualUnmixAdjustmentTool item in adjustmentTools)
            {
                // Handlers are detached before Dispose so the disposed widgets keep no references
                // back to this control.
                item.ColorChangedEvent -= OnComponentColorChanged;
                item.CheckBoxChangedEvent -= OnComponentCheckBoxChanged;
                item.TrackBarValueChangedEvent -= OnTrackBarValueChanged;
                item.Dispose();
            }

            adjustmentTools.Clear();
        }

        /// <summary>
        /// position advances for every layer, editable or not, so stored indices match the full
        /// layer list: layers A (editable), B (not), C (editable) give A→0 and C→2. Layers whose
        /// names compare equal share one key, which ends up holding the later position.
        /// </summary>
        private SortedDictionary<ComponentLayerInfo, int> BuildComponentIndices(CompositeImageViewSettings compositeImageViewSettings)
        {
            SortedDictionary<ComponentLayerInfo, int> sortedDictionary = new SortedDictionary<ComponentLayerInfo, int>(new NameComparer2());
            int position = 0;
            foreach (ComponentLayerInfo item in compositeImageViewSettings.GetComponentLayerInfo())
            {
                if (item.EditingEnabled)
                {
                    sortedDictionary[item] = position;
                }

                position++;
            }

            return sortedDictionary;
        }

        private void CreateComponentWidgets()
        {
            componentIndices = BuildComponentIndices(CompositeSettings);
            componentsTableLayoutPanel.RowCount = componentIndices.Count + 1;
            // Rows 0 and 1 take the scaling and color tools; component widgets start at row 2.
            int rowPos = 0;
            scalingTool.AutoSize = true;
            scalingTool.Margin = new Padding(3, 3, 3, 10);
            AddToTable(scalingTool, rowPos);
            rowPos++;
            colorTool.AutoSize = true;
            colorTool.Name = StringLookup.GetString(311624484);
            colorTool.Size = new Size(267, 22);
            AddToTable(colorTool, rowPos);
            rowPos++;
            int toolNumber = 0;
            // Widgets are created in the dictionary's name order rather than layer-list order, and
            // each gets a running number in its name.
            foreach (ComponentLayerInfo key in componentIndices.Keys)
            {
                VisualUnmixAdjustmentTool visualUnmixAdjustmentTool = new VisualUnmixAdjustmentTool(key);
                int componentIndex = componentIndices[key];
                visualUnmixAdjustmentTool.Name = StringLookup.GetString(311624449) + toolNumber;
                visualUnmixAdjustmentTool.ComponentIndex = componentIndex;
                visualUnmixAdjustmentTool.AutoSize = true;
                AddToTable(visualUnmixAdjustmentTool, rowPos);
                adjustmentTools.Add(visualUnmixAdjustmentTool);
                visualUnmixAdjustmentTool.ColorChangedEvent += OnComponentColorChanged;
                visualUnmixAdjustmentTool.CheckBoxChangedEvent += OnComponentCheckBoxChanged;
                visualUnmixAdjustmentTool.TrackBarValueChangedEvent += OnTrackBarValueChanged;
                rowPos++;
                toolNumber++;
            }
        }

        /// <summary>
        /// index addresses the full list from GetComponentLayerInfo. The existing alpha is kept and
        /// only the RGB of the picked color is used; this handler calls FalseColorsChanged and does
        /// not raise ToolSettingsChangedEvent.
        /// </summary>
        private void OnComponentColorChanged(int index, Color color)
        {
            int alpha = CompositeSettings.GetComponentLayerInfo()[index].AlternateColor.A;
            CompositeSettings.GetComponentLayerInfo()[index].AlternateColor = Color.FromArgb(alpha, color);
            CompositeSettings.FalseColorsChanged();
        }

        /// <summary>
        /// Adds the control and pins it to an explicit cell; colPos defaults to 0 because the table
        /// has one column.
        /// </summary>
        private void AddToTable(Control control, int rowPos, int colPos = 0)
        {
            componentsTableLayoutPanel.Controls.Add(control);
            componentsTableLayoutPanel.SetColumn(control, colPos);
            componentsTableLayoutPanel.SetRow(control, rowPos);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the static layout: a group box filling the control, holding an auto-sizing
        /// single-column table into which the tool widgets are placed later.
        /// </summary>
        private void InitializeComponent()
        {
            componentsGroupBox = new System.Windows.Forms.GroupBox();
            componentsTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            componentsGroupBox.SuspendLayout();
            this.SuspendLayout();
            componentsGroupBox.AutoSize = true;
            componentsGroupBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            componentsGroupBox.Controls.Add(componentsTableLayoutPanel);
            componentsGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            componentsGroupBox.Location = new System.Drawing.Point(0, 0);
            componentsGroupBox.Name = StringLookup.GetString(311624700);
            componentsGroupBox.Size = new System.Drawing.Size(300, 179);
            componentsGroupBox.TabIndex = 0;
            componentsGroupBox.TabStop = false;
            componentsGroupBox.Text = StringLookup.GetString(311624687);
            componentsTableLayoutPanel.AutoSize = true;
            componentsTableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            componentsTableLayoutPanel.ColumnCount = 1;
            componentsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            componentsTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            componentsTableLayoutPanel.Location = new System.Drawing.Point(3, 16);
            componentsTableLayoutPanel.Name = StringLookup.GetString(311638218);
            componentsTableLayoutPanel.RowCount = 4;
            componentsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            componentsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            componentsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            componentsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            componentsTableLayoutPanel.Size = new System.Drawing.Size(294, 160);
            componentsTableLayoutPanel.TabIndex = 0;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(componentsGroupBox);
            this.Name = StringLookup.GetString(311624647);
            this.Size = new System.Drawing.Size(300, 179);
            componentsGroupBox.ResumeLayout(false);
            componentsGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Orders layers by Name alone, delegating the string comparison to the nested comparer;
        /// this ordering sets the widget order and decides which layers collapse into one key.
        /// </summary>
        private sealed class NameComparer2 : IComparer<ComponentLayerInfo>
        {
            private IComparer<string> nameComparer = new AlphaDapiAFComparer();

            public NameComparer2()
            {
            }

            public int Compare(ComponentLayerInfo a, ComponentLayerInfo b)
            {
                return nameComparer.Compare(a.Name, b.Name);
            }
        }
    }
}
