using System;
using System.Windows.Forms;
using Mango.Widgets;

namespace Mango.Views
{
    /// <summary>
    /// Is a <see cref="System.Windows.Forms.UserControl"/> within which the user
    /// can select the display mode.
    ///
    /// This control only applies to CompositeImageViewSettings.
    /// </summary>
    public class BrightfieldFluorescenceTool : UserControl, FenteRia.SuppressEventsClient
    {
        /// <summary>
        /// Holds CompositeImageViewSettings.
        /// </summary>
        private CompositeImageViewSettings _settings;

        /// <summary>
        /// Occurs when tool settings have changed.
        /// </summary>
        private event Action _toolSettingsChangedEvent;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Groups the display mode radio buttons.
        /// </summary>
        private GroupBox groupBox1;

        /// <summary>
        /// Selects the radiant display mode.
        /// </summary>
        private RadioButton radiobuttonbr;

        /// <summary>
        /// Selects the absorptive display mode.
        /// </summary>
        private RadioButton radiobuttonfl;

        /// <summary>
        /// Initializes a new instance of the BrightfieldFluorescenceTool class.
        /// </summary>
        public BrightfieldFluorescenceTool()
        {
            // The designer starts with radiobuttonfl checked. Configure overwrites this once
            // settings are assigned.
            InitializeComponent();
        }

        /// <summary>
        /// Occurs when the tool settings have changed.
        /// </summary>
        public event Action ToolSettingsChangedEvent
        {
            add { _toolSettingsChangedEvent += value; }
            remove { _toolSettingsChangedEvent -= value; }
        }

        /// <summary>
        /// Sets the <see cref="Mango.Views.ImageViewSettings"/>.
        ///
        /// The display mode selection is shown only if the current settings are CompositeImageViewSettings.
        /// </summary>
        public ImageViewSettings ImageViewSettings
        {
            set
            {
                // A non-composite settings object gives null, which hides the whole group. The
                // value itself must not be null.
                CompositeImageViewSettings settings = value.CurrentSettings as CompositeImageViewSettings;
                _settings = settings;
                Configure();
            }
        }

        /// <summary>
        /// Gets or sets the value of the class "SuppressEvents" mutator.
        /// </summary>
        /// <value>The suppress events.</value>
        public FenteRia.SuppressEventsToken SuppressEvents { get; set; }

        /// <summary>
        /// Configures this instance based on the composite image settings.
        /// </summary>
        private void Configure()
        {
            // The buttons are set from the settings while events are suppressed. Their
            // CheckedChanged handlers then return early instead of writing the same mode back and
            // raising ToolSettingsChangedEvent.
            using (new FenteRia.SuppressEvents(this))
            {
                // With no composite settings, the buttons are hidden. A user therefore cannot
                // reach SetDisplayMode while _settings is null.
                groupBox1.Visible = _settings != null;
                if (_settings != null)
                {
                    // radiobuttonbr reflects Radiant and radiobuttonfl reflects Absorptive. This
                    // matches the handlers wired in InitializeComponent.
                    radiobuttonbr.Checked = _settings.DisplayMode == DisplayMode.edm_Radiant;
                    radiobuttonfl.Checked = _settings.DisplayMode == DisplayMode.edm_Absorptive;
                }
            }
        }

        /// <summary>
        /// Sets display modes with respect to composite image view settings.
        /// </summary>
        /// <param name="sender">A sender.</param>
        /// <param name="mode">A <see cref="Mango.Views.DisplayMode"/>.</param>
        private void SetDisplayMode(object sender, DisplayMode mode)
        {
            // This is true only while Configure is syncing the buttons, so programmatic changes
            // are ignored here.
            if (SuppressEvents)
            {
                return;
            }

            RadioButton button = sender as RadioButton;
            // CheckedChanged fires on both the button being unchecked and the one being checked.
            // Acting only for the checked one applies each switch once.
            if (button == null || !button.Checked)
            {
                return;
            }

            // Setting the same mode again raises nothing, so listeners are notified only on a real
            // change.
            if (_settings.DisplayMode != mode)
            {
                _settings.DisplayMode = mode;
                OnToolSettingsChanged();
            }
        }

        /// <summary>
        /// Sets the brightfield display mode.
        /// </summary>
        /// <param name="sender">A sender.</param>
        /// <param name="e">A <see cref="System.EventArgs"/>.</param>
        private void OnBrightfieldMode(object sender, EventArgs e)
        {
            // This handler is wired to radiobuttonfl and selects Absorptive.
            SetDisplayMode(sender, DisplayMode.edm_Absorptive);
        }

        /// <summary>
        /// Sets the fluorescence display mode.
        /// </summary>
        /// <param name="sender">A sender.</param>
        /// <param name="e">A <see cref="System.EventArgs"/>.</param>
        private void OnFluorescenceMode(object sender, EventArgs e)
        {
            // This handler is wired to radiobuttonbr and selects Radiant.
            SetDisplayMode(sender, DisplayMode.edm_Radiant);
        }

        /// <summary>
        /// Notifies the controller of changed tool settings.
        /// </summary>
        private void OnToolSettingsChanged()
        {
            if (_toolSettingsChangedEvent != null)
            {
                _toolSettingsChangedEvent();
            }
        }

        /// <summary>
        /// Releases all resources used by this component.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radiobuttonbr = new System.Windows.Forms.RadioButton();
            this.radiobuttonfl = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();

            // groupBox1
            this.groupBox1.AutoSize = true;
            this.groupBox1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupBox1.Controls.Add(this.radiobuttonbr);
            this.groupBox1.Controls.Add(this.radiobuttonfl);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = StringResources.GetString(311636414);
            this.groupBox1.Size = new System.Drawing.Size(235, 56);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = StringResources.GetString(311636375);

            // radiobuttonbr
            this.radiobuttonbr.AutoSize = true;
            this.radiobuttonbr.Location = new System.Drawing.Point(140, 20);
            this.radiobuttonbr.Name = StringResources.GetString(311636357);
            this.radiobuttonbr.Size = new System.Drawing.Size(89, 17);
            this.radiobuttonbr.TabIndex = 1;
            this.radiobuttonbr.Text = StringResources.GetString(311636581);
            this.radiobuttonbr.UseVisualStyleBackColor = true;
            this.radiobuttonbr.CheckedChanged += new System.EventHandler(this.OnFluorescenceMode);

            // radiobuttonfl
            this.radiobuttonfl.AutoSize = true;
            this.radiobuttonfl.Checked = true;
            this.radiobuttonfl.Location = new System.Drawing.Point(7, 20);
            this.radiobuttonfl.Name = StringResources.GetString(311636569);
            this.radiobuttonfl.Size = new System.Drawing.Size(71, 17);
            this.radiobuttonfl.TabIndex = 0;
            this.radiobuttonfl.TabStop = true;
            this.radiobuttonfl.Text = StringResources.GetString(311636534);
            this.radiobuttonfl.UseVisualStyleBackColor = true;
            this.radiobuttonfl.CheckedChanged += new System.EventHandler(this.OnBrightfieldMode);

            // BrightfieldFluorescenceTool
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.groupBox1);
            this.Name = StringResources.GetString(311636523);
            this.Size = new System.Drawing.Size(235, 56);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
