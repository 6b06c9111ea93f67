/*
 * Settings panel for the composite image view, stacking a brightfield/fluorescence tool, a
 * show-components tool and a restore-to-defaults button in a single-column table layout. Assigning
 * Settings hands the same settings object to both tools, and either tool's change event is
 * forwarded through FireSettingsChanged, so listeners see one change stream for the whole panel.
 * The restore button reconfigures the settings through their own default restorer, syncs layer
 * colors to the spectral colors, rebuilds the component widgets, re-pushes settings to the tools
 * and only then fires a change.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Mango;

namespace Mango.Views {
    public class CompositeOptionsPanel : ViewEditorPanel {
        public CompositeOptionsPanel() {
            InitializeComponent();
            OwnEvents();
        }

        public override ImageViewSettings Settings {
            set {
                base.Settings = value;
				this.m_brightfieldFluorescenceToolStrip.ImageViewSettings = value;
				this.m_showComponentsToolStrip.Settings = value;
			}
        }

        public Point ShowComponentsToolLocation {
            get { return this.m_showComponentsToolStrip.Location; }
        }

        public Size ShowComponentsToolSize {
            get { return this.m_showComponentsToolStrip.Size; }
        }

        /// <summary>
        /// The setter discards its value, so callers cannot turn brightness/contrast controls on
        /// for this panel.
        /// </summary>
        public override bool ShowBrightnessContrastControls {
            set {
                return;
            }
        }
        
        /// <summary>
        /// Must run after InitializeComponent, because the tool fields are created there and would
        /// be null before it.
        /// </summary>
        private void OwnEvents() {
			this.m_brightfieldFluorescenceToolStrip.ToolSettingsChangedEvent +=
				new Action(FireSettingsChanged);

			this.m_showComponentsToolStrip.ToolSettingsChangedEvent +=
				new Action(FireSettingsChanged);
		}

		public override void UpdateToSettings() {
			this.m_brightfieldFluorescenceToolStrip.ImageViewSettings = this.Settings;
			this.m_showComponentsToolStrip.Settings = this.Settings;
		}

		public void RebuildComponentWidgets() {
			this.m_showComponentsToolStrip.RebuildComponentWidgets();
		}

		/// <summary>
		/// The order matters: colors are synced right after the defaults are applied and before the
		/// widgets are rebuilt, and the change event fires last, once both tools already hold the
		/// restored settings.
		/// </summary>
		private void m_restoreToDefaultsButton_Click(
			object sender,
			EventArgs e) {
			this.Settings.DefaultRestorer.Configure(
				this.Settings,
				ImageViewType.EImageView_Composite);
			SyncComponentColors();
			this.RebuildComponentWidgets();
			this.UpdateToSettings();
			FireSettingsChanged();
		}

		private void SyncComponentColors() {
			// The cast throws InvalidCastException if CompositeViewSettings is not a
			// CompositeImageViewSettings.
			CompositeImageViewSettings b_settings =
				(CompositeImageViewSettings)this.Settings.CompositeViewSettings;

			Dictionary<string, Color> spectrum_colors =
				b_settings.SpectralComponentColors;

			IList<ComponentLayerInfo> layer_colors =
				b_settings.GetComponentLayerInfo();

			// We keep two sets of colors, and want to update the
			// rendered color whenever they are out of sync. It's
			// somewhat dodgey to use the two parallel structures like
			// this, but it's risky to update the spectral color
			// structure once the configuration is loaded, so we'll
			// just sync the colors occasionally every time the user
			// does something that might change the spectral configuration.
			bool changed = false;
			foreach(ComponentLayerInfo layer in layer_colors) {
				// The dictionary indexer throws KeyNotFoundException if a layer's name has no
				// entry in the spectral color table.
				if (layer.AlternateColor != spectrum_colors[layer.Name]) {
					changed = true;
					layer.AlternateColor = spectrum_colors[layer.Name];
				}
			}
			// FalseColorsChanged is called at most once per sync, and only when at least one layer
			// color actually differed.
			if (changed) {
				b_settings.FalseColorsChanged();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
			this.m_brightfieldFluorescenceToolStrip = new Mango.Views.BrightfieldFluorescenceTool();
			this.m_showComponentsToolStrip = new Mango.Views.ShowComponentsTool();
			this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.m_restoreToDefaultsButton = new System.Windows.Forms.Button();
			this.m_tableLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_brightfieldFluorescenceToolStrip
			// 
			this.m_brightfieldFluorescenceToolStrip.AutoSize = true;
			this.m_brightfieldFluorescenceToolStrip.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_brightfieldFluorescenceToolStrip.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_brightfieldFluorescenceToolStrip.Location = new System.Drawing.Point(3, 3);
			this.m_brightfieldFluorescenceToolStrip.Name = "m_brightfieldFluorescenceToolStrip";
			this.m_brightfieldFluorescenceToolStrip.Size = new System.Drawing.Size(303, 56);
			this.m_brightfieldFluorescenceToolStrip.TabIndex = 0;
			// 
			// m_showComponentsToolStrip
			// 
			this.m_showComponentsToolStrip.AutoSize = true;
			this.m_showComponentsToolStrip.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_showComponentsToolStrip.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_showComponentsToolStrip.Location = new System.Drawing.Point(3, 65);
			this.m_showComponentsToolStrip.Name = "m_showComponentsToolStrip";
			this.m_showComponentsToolStrip.Size = new System.Drawing.Size(303, 179);
			this.m_showComponentsToolStrip.TabIndex = 4;
			// 
			// m_restoreToDefaultsButton
			// 
			this.m_restoreToDefaultsButton.Name = "m_restoreToDefaultsButton";
			this.m_restoreToDefaultsButton.Size = new System.Drawing.Size(116, 23);
			this.m_restoreToDefaultsButton.Text = "Restore to Defaults";
			this.m_restoreToDefaultsButton.AutoSize = true;
			this.m_restoreToDefaultsButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_restoreToDefaultsButton.Click += new System.EventHandler(this.m_restoreToDefaultsButton_Click);
			// 
			// m_tableLayoutPanel
			// 
			this.m_tableLayoutPanel.AutoSize = true;
			this.m_tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_tableLayoutPanel.ColumnCount = 1;
			this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_tableLayoutPanel.Controls.Add(this.m_brightfieldFluorescenceToolStrip, 0, 0);
			this.m_tableLayoutPanel.Controls.Add(this.m_showComponentsToolStrip, 0, 3);
			this.m_tableLayoutPanel.Controls.Add(this.m_restoreToDefaultsButton, 0, 4);
			this.m_tableLayoutPanel.Location = new System.Drawing.Point(3, 5);
			this.m_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
			this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
			this.m_tableLayoutPanel.RowCount = 5;
			this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_tableLayoutPanel.Size = new System.Drawing.Size(309, 247);
			this.m_tableLayoutPanel.TabIndex = 5;
			// 
			// CompositeOptionsPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_tableLayoutPanel);
			this.Name = "CompositeOptionsPanel";
			this.Size = new System.Drawing.Size(312, 252);
			this.m_tableLayoutPanel.ResumeLayout(false);
			this.m_tableLayoutPanel.PerformLayout();
			this.m_tableLayoutPanel.Dock = DockStyle.Fill;
			this.m_tableLayoutPanel.AutoSize = true;
			this.m_tableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

        private System.ComponentModel.IContainer components;
		private BrightfieldFluorescenceTool m_brightfieldFluorescenceToolStrip;
		private ShowComponentsTool m_showComponentsToolStrip;
		protected System.Windows.Forms.TableLayoutPanel m_tableLayoutPanel;
		private System.Windows.Forms.Button m_restoreToDefaultsButton;
	}
}
