/*
 * Offers two radio buttons that switch the Abundance flag of the current composite view settings
 * and report each change through ToolSettingsChangedEvent. Assigning ImageViewSettings loads the
 * flag into the buttons inside a SuppressEvents scope. The CheckedChanged handler returns early
 * while the SuppressEvents token is true, so loading the buttons doesn't write back. A user click
 * goes through OnAbundanceCheckedChanged, which writes the flag and then fires the event. If the
 * current settings aren't composite, both directions do nothing.
 */
namespace Mango.Views
{
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using FenteRia;

    public class ComponentScalingTool : System.Windows.Forms.UserControl, SuppressEventsClient
    {
        public ComponentScalingTool()
        {
            this.InitializeComponent();
        }

        public event Action ToolSettingsChangedEvent 
        {
            add 
            {
                // Subscribing is lock-free. The handler is combined with a snapshot of the
                // delegate and published with CompareExchange. The loop retries if another thread
                // replaced the delegate in between, so concurrent adds are not lost.
                var current = this.m_toolSettingsChangedEvent;
                Action original;
                do 
                {
                    original = current;
                    var combination = (Action)Action.Combine(original, value);
                    current = Interlocked.CompareExchange(ref this.m_toolSettingsChangedEvent, combination, original);
                } while (ReferenceEquals(current, original) == false);
            }
            remove 
            {
                // This is the same retry loop as add, using Action.Remove. Removing a handler that
                // was never added leaves the delegate unchanged.
                var current = this.m_toolSettingsChangedEvent;
                Action original;
                do 
                {
                    original = current;
                    var combination = (Action)Action.Remove(original, value);
                    current = Interlocked.CompareExchange(ref this.m_toolSettingsChangedEvent, combination, original);
                } while (ReferenceEquals(current, original) == false);
            }
        }

        public ImageViewSettings ImageViewSettings 
        {
            set
            {
                this.m_settings = value;
                this.UpdateToSettingsInternal();
            }
        }

        private ImageViewSettings GetSettings()
        {
            return this.m_settings;
        }

        private ImageViewSettings m_settings;

        public SuppressEventsToken SuppressEvents 
        {
            get
            {
                return this.m_suppressEventsToken;
            }
            set
            {
                this.m_suppressEventsToken = value;
            }
        }

        private SuppressEventsToken m_suppressEventsToken;

        private CompositeImageViewSettings GetCompositeSettings()
        {
            return this.GetSettings().CurrentSettings as CompositeImageViewSettings;
        }

        private void UpdateToSettingsInternal()
        {
            // ImageViewSettings must already be assigned. A current type that isn't composite
            // leaves the buttons as they are.
            if (null == this.GetCompositeSettings())
            {
                return;
            }

            using (var suppressEvents = new SuppressEvents(this))
            {
                bool abundance = this.GetCompositeSettings().Abundance;
                // Both buttons mirror one flag. True checks "Best" and false checks "Rescale All".
                this.scaleAcrossAllComponents.Checked = !abundance;
                this.abundance.Checked = abundance;
            }
        }

        private void abundance_CheckedChanged(object sender, EventArgs e) 
        {
            // The "Best" button maps to Abundance true. The "Rescale All" handler in
            // InitializeComponent passes false instead.
            this.OnAbundanceCheckedChanged(sender, true);
        }

        private void OnAbundanceCheckedChanged(object sender, bool abundance) 
        {
            if ((bool)this.SuppressEvents)
            {
                return;
            }
            // CheckedChanged fires both for the button losing its check and for the one gaining
            // it. Only the newly checked button goes on, so one click raises one event.
            if ((null == sender) || false == ((RadioButton)sender).Checked) 
            {
                return;
            }

            if (this.GetCompositeSettings() != null) 
            {
                this.GetCompositeSettings().Abundance = abundance;
                // The event is raised only after the flag has been written, so subscribers read
                // the new value.
                this.FireToolSettingsChanged();
            }
        }

        private void FireToolSettingsChanged()
        {
            if (null != this.m_toolSettingsChangedEvent) 
            {
                this.m_toolSettingsChangedEvent();
            }
        }

        private Action m_toolSettingsChangedEvent;

        protected override void Dispose(bool disposing) 
        {
            if (disposing && (this.components != null)) 
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() 
        {
            this.scaleAcrossAllComponents = new System.Windows.Forms.RadioButton();
            this.abundance = new System.Windows.Forms.RadioButton();
            this.scaleOptionsLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // scaleAcrossAllComponents
            // 
            this.scaleAcrossAllComponents.AutoSize = true;
            this.scaleAcrossAllComponents.Checked = true;
            this.scaleAcrossAllComponents.Location = new System.Drawing.Point(185, 8);
            this.scaleAcrossAllComponents.Name = "scaleAcrossAllComponents";
            this.scaleAcrossAllComponents.Size = new System.Drawing.Size(74, 17);
            this.scaleAcrossAllComponents.TabIndex = 0;
            this.scaleAcrossAllComponents.TabStop = true;
            this.scaleAcrossAllComponents.Text = "Rescale All";
            this.scaleAcrossAllComponents.UseVisualStyleBackColor = true;
            this.scaleAcrossAllComponents.CheckedChanged += delegate(object sender, EventArgs e) {
                this.OnAbundanceCheckedChanged(sender, false);
            };
            // 
            // abundance
            // 
            this.abundance.AutoSize = true;
            this.abundance.Location = new System.Drawing.Point(108, 8);
            this.abundance.Name = "abundance";
            this.abundance.Size = new System.Drawing.Size(47, 17);
            this.abundance.TabIndex = 1;
            this.abundance.Text = "Best";
            this.abundance.UseVisualStyleBackColor = true;
            this.abundance.CheckedChanged += new System.EventHandler(this.abundance_CheckedChanged);
            // 
            // scaleOptionsLabel
            // 
            this.scaleOptionsLabel.AutoSize = true;
            this.scaleOptionsLabel.Location = new System.Drawing.Point(3, 10);
            this.scaleOptionsLabel.Name = "scaleOptionsLabel";
            this.scaleOptionsLabel.Size = new System.Drawing.Size(86, 13);
            this.scaleOptionsLabel.TabIndex = 2;
            this.scaleOptionsLabel.Text = "Multi-field scaling";
            // 
            // ComponentScalingTool
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.scaleOptionsLabel);
            this.Controls.Add(this.scaleAcrossAllComponents);
            this.Controls.Add(this.abundance);
            this.Name = "ComponentScalingTool";
            this.Size = new System.Drawing.Size(290, 40);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components;

        private RadioButton abundance;

        private RadioButton scaleAcrossAllComponents;

        private Label scaleOptionsLabel;
    }

}
