/*
 * Puts a BrightfieldFluorescenceTool above a BrightnessContrastTool in a one-column table and
 * keeps both tools pointed at the same ImageViewSettings. Assigning Settings or calling
 * UpdateToSettings passes that object to each tool. A ToolSettingsChangedEvent from either tool is
 * forwarded through FireSettingsChanged, so listeners of the panel see one stream of changes.
 */
namespace Mango.Views {
using System;
using System.Windows.Forms;

    public class ComponentOptionsPanel : ViewEditorPanel {

        private System.ComponentModel.IContainer components;

        protected BrightfieldFluorescenceTool m_brightfieldFluorescenceTool;

        protected BrightnessContrastTool m_brightnessContrastTool;

        protected System.Windows.Forms.TableLayoutPanel m_tableLayout;

        public ComponentOptionsPanel() {
            this.InitializeComponent();
            // This must run after InitializeComponent, because both tool fields stay null until it
            // creates them.
            this.HookToolEvents();
        }

        public override ImageViewSettings Settings {
            set {
                // The value is stored in the base first, so a later UpdateToSettings call pushes
                // this same object to the tools again.
                base.Settings = value;
                this.m_brightnessContrastTool.ImageViewSettings = value;
                this.m_brightfieldFluorescenceTool.ImageViewSettings = value;
            }
        }

        public override bool ShowBrightnessContrastControls {
            // This hides or shows only the brightness/contrast tool. The other tool stays as it
            // is.
            set { this.m_brightnessContrastTool.Visible = value; }
        }

        public override void UpdateToSettings() {
            // The settings the base already holds are handed to both tools again, so each tool
            // reloads from the shared object.
            this.m_brightfieldFluorescenceTool.ImageViewSettings = this.Settings;
            this.m_brightnessContrastTool.ImageViewSettings = this.Settings;
        }

        private void HookToolEvents() {
            this.m_brightfieldFluorescenceTool.ToolSettingsChangedEvent += new System.Action(this.FireSettingsChanged);
            this.m_brightnessContrastTool.ToolSettingsChangedEvent += new System.Action(this.FireSettingsChanged);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.m_brightfieldFluorescenceTool = new BrightfieldFluorescenceTool();
            this.m_brightnessContrastTool = new BrightnessContrastTool();
            this.m_tableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_tableLayout.SuspendLayout();
            this.SuspendLayout();
            //
            // m_brightfieldFluorescenceTool
            //
            this.m_brightfieldFluorescenceTool.AutoSize = true;
            this.m_brightfieldFluorescenceTool.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_brightfieldFluorescenceTool.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_brightfieldFluorescenceTool.Location = new System.Drawing.Point(3, 3);
            this.m_brightfieldFluorescenceTool.Name = "m_brightfieldFluorescenceTool";
            this.m_brightfieldFluorescenceTool.Size = new System.Drawing.Size(292, 56);
            this.m_brightfieldFluorescenceTool.TabIndex = 0;
            //
            // m_brightnessContrastTool
            //
            this.m_brightnessContrastTool.AutoSize = true;
            this.m_brightnessContrastTool.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_brightnessContrastTool.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_brightnessContrastTool.Location = new System.Drawing.Point(3, 65);
            this.m_brightnessContrastTool.Name = "m_brightnessContrastTool";
            this.m_brightnessContrastTool.Size = new System.Drawing.Size(292, 144);
            this.m_brightnessContrastTool.TabIndex = 1;
            //
            // m_tableLayout
            //
            this.m_tableLayout.AutoSize = true;
            this.m_tableLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_tableLayout.ColumnCount = 1;
            this.m_tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tableLayout.Controls.Add(this.m_brightfieldFluorescenceTool, 0, 0);
            this.m_tableLayout.Controls.Add(this.m_brightnessContrastTool, 0, 1);
            this.m_tableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tableLayout.Location = new System.Drawing.Point(0, 0);
            this.m_tableLayout.Name = "m_tableLayout";
            this.m_tableLayout.RowCount = 2;
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayout.Size = new System.Drawing.Size(298, 212);
            this.m_tableLayout.TabIndex = 2;
            //
            // ComponentOptionsPanel
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_tableLayout);
            this.Name = "ComponentOptionsPanel";
            this.Size = new System.Drawing.Size(298, 212);
            this.m_tableLayout.ResumeLayout(false);
            this.m_tableLayout.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
