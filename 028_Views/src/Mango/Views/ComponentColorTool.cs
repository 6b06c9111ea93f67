/*
 * Two radio buttons choose between the primary and alternate color in composite image settings.
 * Assigning ImageViewSettings refreshes the buttons inside a SuppressEvents scope. A user click
 * reaches radio_CheckedChanged with true for Alternate and false for Primary. That method sets
 * UseAlternateColor and raises ToolSettingsChangedEvent. When the current settings are not
 * composite, Display leaves the buttons as they are and clicks change nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FenteRia;

namespace Mango.Views
{
	public class ComponentColorTool : UserControl, SuppressEventsClient
	{
		public ComponentColorTool()
		{
			InitializeComponent();
			this.radioAlternate.CheckedChanged += new EventHandler(radio_CheckedChanged);
			// Alternate goes through the EventArgs overload, which passes true. Primary uses an
			// inline handler that passes false.
			this.radioPrimary.CheckedChanged += delegate(object sender, EventArgs args) { radio_CheckedChanged(sender, false); };
		}

		public event Action ToolSettingsChangedEvent;

		#region UserControl Members

		public SuppressEventsToken SuppressEvents
		{
			get { return m_suppressEventsToken; }
			set { m_suppressEventsToken = value; }
		}

		public ImageViewSettings ImageViewSettings
		{
			set
			{
				m_ImageViewSettings = value;

				this.Display();
			}
		}
		#endregion

		#region Private Members

		private ImageViewSettings Settings
		{
			get { return m_ImageViewSettings; }
		}

		private CompositeImageViewSettings CompSettings
		{
			// Null when the current settings are not composite; both Display and the click handler
			// then do nothing.
			get { return this.Settings.CurrentSettings as CompositeImageViewSettings; }
		}

		private void Display()
		{
			if (this.CompSettings == null)
			{
				return;
			}

			using (SuppressEvents suppressor = new SuppressEvents(this))
			{
				this.radioPrimary.Checked = !this.CompSettings.UseAlternateColor;
				this.radioAlternate.Checked = this.CompSettings.UseAlternateColor;
			}
		}

		void radio_CheckedChanged(object sender, EventArgs e)
		{
			this.radio_CheckedChanged(sender, true);
		}

		private void radio_CheckedChanged(object sender, bool UseAlternate)
		{
			// Changes are skipped while the token reads true, which covers the updates Display
			// makes inside its SuppressEvents scope.
			if ((bool)this.SuppressEvents)
			{
				return;
			}
			// Switching buttons fires CheckedChanged on both of them. Only the newly checked one
			// gets past this check, so one click writes the setting once and notifies once.
			if (sender == null || !((RadioButton)sender).Checked)
			{
				return;
			}

			if (this.CompSettings != null)
			{
				this.CompSettings.UseAlternateColor = UseAlternate;
				this.NotifyChanged();
			}
		}

		private void NotifyChanged()
		{
			// The null check skips raising the event when nobody has subscribed.
			if (this.ToolSettingsChangedEvent != null)
			{
				this.ToolSettingsChangedEvent();
			}
		}
		#endregion
		#region Custom setter complements
		private ImageViewSettings m_ImageViewSettings = null;
		private SuppressEventsToken m_suppressEventsToken;

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.radioAlternate = new System.Windows.Forms.RadioButton();
			this.radioPrimary = new System.Windows.Forms.RadioButton();
			this.labelColor = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// radioAlternate
			// 
			this.radioAlternate.AutoSize = true;
			this.radioAlternate.Location = new System.Drawing.Point(185, 2);
			this.radioAlternate.Name = "radioAlternate";
			this.radioAlternate.Size = new System.Drawing.Size(77, 17);
			this.radioAlternate.TabIndex = 1;
			this.radioAlternate.Text = "Alternate";
			this.radioAlternate.UseVisualStyleBackColor = true;
			// 
			// radioPrimary
			// 
			this.radioPrimary.AutoSize = true;
			this.radioPrimary.Checked = true;
			this.radioPrimary.Location = new System.Drawing.Point(84, 2);
			this.radioPrimary.Name = "radioPrimary";
			this.radioPrimary.Size = new System.Drawing.Size(74, 17);
			this.radioPrimary.TabIndex = 0;
			this.radioPrimary.TabStop = true;
			this.radioPrimary.Text = "Primary";
			this.radioPrimary.UseVisualStyleBackColor = true;
			// 
			// labelColor
			// 
			this.labelColor.AutoSize = true;
			this.labelColor.Location = new System.Drawing.Point(3, 4);
			this.labelColor.Name = "labelColor";
			this.labelColor.Size = new System.Drawing.Size(74, 13);
			this.labelColor.TabIndex = 2;
			this.labelColor.Text = "Color scheme:";
			// 
			// ComponentColorTool
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.Controls.Add(this.labelColor);
			this.Controls.Add(this.radioPrimary);
			this.Controls.Add(this.radioAlternate);
			this.Name = "ComponentColorTool";
			this.Size = new System.Drawing.Size(306, 29);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.ComponentModel.IContainer components = null;
		private RadioButton radioAlternate;
		private RadioButton radioPrimary;
		private Label labelColor;
	}
}
