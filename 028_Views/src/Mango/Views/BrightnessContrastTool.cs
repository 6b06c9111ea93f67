using System;
using System.ComponentModel;
using System.Windows.Forms;
using FenteRia;

namespace Mango.Views
{
    /// <summary>
    /// Two sliders mapped to the first layer's brightness and contrast; moving either writes both
    /// values to every layer and raises ToolSettingsChangedEvent.
    /// </summary>
    public class BrightnessContrastTool : UserControl, SuppressEventsClient
    {
        public TrackBar BrightnessSlider { get { return brightnessSlider; } }
        public TrackBar ContrastSlider { get { return contrastSlider; } }
        public ImageViewSettings ImageViewSettings { set { settings = value; UpdateToSettings(); } }

        public event Action ToolSettingsChangedEvent;

        public SuppressEventsToken SuppressEvents { get { return suppress; } set { suppress = value; } }

        public BrightnessContrastTool()
        {
            InitializeComponent();

            InitializeControls();
        }


        private ImageViewTypeSettings Viewsettings
        {
            get { return settings.CurrentSettings; }
        }

        /// <summary>
        /// Does nothing until settings are assigned. Events are suppressed so setting slider
        /// positions does not write values back into the settings.
        /// </summary>
        public void UpdateToSettings()
        {
            if (settings != null)
                using (new SuppressEvents(this))
                {
                    SetSlider(BrightnessSlider, brightnessText, Viewsettings.Brightness[0]);
                    SetSlider(ContrastSlider, contrastText, Viewsettings.Contrast[0]);
                }
        }

        private void InitializeControls()
        {
            InitializeSlider(BrightnessSlider);
            InitializeSlider(ContrastSlider);
        }

        private void InitializeSlider(TrackBar slider)
        {
            // Slider positions run from -100 to 100 and map to -1.0 to 1.0, so each step is 0.01.
            // For example, 25 becomes 0.25.
            slider.Minimum = -range;
            slider.Maximum = range;
            slider.TickFrequency = frequency;
        }

        private void SetSlider(TrackBar slider, TextBox text, float bcValue)
        {
            int value = ScaledInt(bcValue);
            // Value is assigned only when it differs, so an unchanged position does not raise
            // ValueChanged. Values outside -100..100 make TrackBar throw.
            if (slider.Value != value)
                slider.Value = value;
            // The text shows the stored float, not the rounded slider position.
            text.Text = Format(bcValue);
        }

        // Handles change to brightness slider position
        private void BrightnessValueChanged(Object sender, EventArgs e)
        {
            // Skips changes made by UpdateToSettings, so they are not written back to the
            // settings.
            if (SuppressEvents) return;
            var scaled = Scaled(BrightnessSlider.Value);
            // Contrast is read back unchanged from layer 0, so only brightness moves. Every layer
            // ends up with layer 0's contrast.
            Viewsettings.SetBrightnessContrastAllLayers(scaled, Viewsettings.Contrast[0]);
            brightnessText.Text = Format(scaled);
            OnValueChanged();
        }

        private float Scaled(int i)
        {
            return (float)i / range;
        }

        private int ScaledInt(float bcValue)
        {
            // Rounds to the nearest slider step. For example, 0.237 becomes 24.
            return (int)Math.Round(bcValue * range);
        }

        /// <summary>
        /// Shows the value as a whole percent with a sign. For example, 0.25 gives "+25", -0.3
        /// gives "-30" and 0 gives "0".
        /// </summary>
        public static string Format(float value)
        {
            var intstring = (int)Math.Round(value * 100d);
            // Only positive values get a format with an explicit plus sign. Zero and negative
            // values use "0", which still prints the minus sign.
            var format = intstring > 0 ? "+0;-0;0" : "0";
            return intstring.ToString(format);
        }

        private void OnValueChanged()
        {
            ToolSettingsChangedEvent?.Invoke();
        }

        #region Component Designer generated code

        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.brightnessSlider = new System.Windows.Forms.TrackBar();
            this.brightnessLabel = new System.Windows.Forms.Label();
            this.contrastLabel = new System.Windows.Forms.Label();
            this.contrastSlider = new System.Windows.Forms.TrackBar();
            this.settingsGroup = new System.Windows.Forms.GroupBox();
            this.contrastText = new System.Windows.Forms.TextBox();
            this.brightnessText = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.brightnessSlider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.contrastSlider)).BeginInit();
            this.settingsGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // brightnessSlider
            // 
            this.brightnessSlider.Location = new System.Drawing.Point(67, 19);
            this.brightnessSlider.Minimum = -100;
            this.brightnessSlider.Name = "brightnessSlider";
            this.brightnessSlider.Size = new System.Drawing.Size(187, 45);
            this.brightnessSlider.TabIndex = 1;
            this.brightnessSlider.ValueChanged += new System.EventHandler(this.BrightnessValueChanged);
            // 
            // brightnessLabel
            // 
            this.brightnessLabel.AutoSize = true;
            this.brightnessLabel.Location = new System.Drawing.Point(6, 24);
            this.brightnessLabel.Name = "brightnessLabel";
            this.brightnessLabel.Size = new System.Drawing.Size(59, 13);
            this.brightnessLabel.TabIndex = 0;
            this.brightnessLabel.Text = "Brightness:";
            // 
            // contrastLabel
            // 
            this.contrastLabel.AutoSize = true;
            this.contrastLabel.Location = new System.Drawing.Point(6, 87);
            this.contrastLabel.Name = "contrastLabel";
            this.contrastLabel.Size = new System.Drawing.Size(49, 13);
            this.contrastLabel.TabIndex = 3;
            this.contrastLabel.Text = "Contrast:";
            // 
            // contrastSlider
            // 
            this.contrastSlider.Location = new System.Drawing.Point(67, 80);
            this.contrastSlider.Minimum = -100;
            this.contrastSlider.Name = "contrastSlider";
            this.contrastSlider.Size = new System.Drawing.Size(187, 45);
            this.contrastSlider.TabIndex = 4;
            this.contrastSlider.ValueChanged += new System.EventHandler((o,e) => { if (SuppressEvents) return; var scaled = Scaled(ContrastSlider.Value); this.Viewsettings.SetBrightnessContrastAllLayers(Viewsettings.Brightness[0], scaled); contrastText.Text = Format(scaled); OnValueChanged(); });
            // 
            // settingsGroup
            // 
            this.settingsGroup.AutoSize = true;
            this.settingsGroup.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.settingsGroup.Controls.Add(this.contrastText);
            this.settingsGroup.Controls.Add(this.brightnessText);
            this.settingsGroup.Controls.Add(this.contrastSlider);
            this.settingsGroup.Controls.Add(this.brightnessLabel);
            this.settingsGroup.Controls.Add(this.contrastLabel);
            this.settingsGroup.Controls.Add(this.brightnessSlider);
            this.settingsGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.settingsGroup.Location = new System.Drawing.Point(0, 0);
            this.settingsGroup.Name = "settingsGroup";
            this.settingsGroup.Size = new System.Drawing.Size(292, 144);
            this.settingsGroup.TabIndex = 0;
            this.settingsGroup.TabStop = false;
            this.settingsGroup.Text = "Settings";
            // 
            // contrastText
            // 
            this.contrastText.Location = new System.Drawing.Point(256, 84);
            this.contrastText.Name = "contrastText";
            this.contrastText.ReadOnly = true;
            this.contrastText.Size = new System.Drawing.Size(30, 20);
            this.contrastText.TabIndex = 5;
            this.contrastText.TabStop = false;
            this.contrastText.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // brightnessText
            // 
            this.brightnessText.Location = new System.Drawing.Point(256, 21);
            this.brightnessText.Name = "brightnessText";
            this.brightnessText.ReadOnly = true;
            this.brightnessText.Size = new System.Drawing.Size(30, 20);
            this.brightnessText.TabIndex = 2;
            this.brightnessText.TabStop = false;
            this.brightnessText.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // BrightnessContrastTool
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.settingsGroup);
            this.Name = "BrightnessContrastTool";
            this.Size = new System.Drawing.Size(292, 144);
            ((System.ComponentModel.ISupportInitialize)(this.brightnessSlider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.contrastSlider)).EndInit();
            this.settingsGroup.ResumeLayout(false);
            this.settingsGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        
        private TrackBar brightnessSlider;
        private System.Windows.Forms.Label brightnessLabel;
        private System.Windows.Forms.Label contrastLabel;
        private System.Windows.Forms.TrackBar contrastSlider;
        private System.Windows.Forms.GroupBox settingsGroup;
        private System.Windows.Forms.TextBox contrastText;
        private System.Windows.Forms.TextBox brightnessText;
        #endregion

        private ImageViewSettings settings;

        private SuppressEventsToken suppress;
        private readonly int range = 100;
        private readonly int frequency = 10;
    }
}
