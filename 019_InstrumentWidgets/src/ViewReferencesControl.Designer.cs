using System.Windows.Forms;

namespace InstrumentWidgets
{
    partial class ViewReferencesControl
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button m_exportRefButton;
        private System.Windows.Forms.GroupBox m_statsGrpBox;
        protected System.Windows.Forms.Label m_refAvailValue;
        private System.Windows.Forms.Label m_refAvailLabel;
        protected System.Windows.Forms.Label m_peakCountsValue;
        protected System.Windows.Forms.Label m_exposureTimeValue;
        protected System.Windows.Forms.Label m_exposureLabel;
        protected System.Windows.Forms.Label m_peakCountLabel;
        private System.Windows.Forms.Label m_vtLabel;
        protected System.Windows.Forms.Label m_lastMeasuredValue;
        private Label m_lastMeasuredLabel;
        protected System.Windows.Forms.Label m_responsivityValue;
        protected System.Windows.Forms.Label m_responsivityLabel;
        private System.Windows.Forms.ComboBox m_targetIlluminationCombo;
        protected System.Windows.Forms.ComboBox m_filterComboBox;
        protected System.Windows.Forms.Label m_filterSelectLabel;
        protected System.Windows.Forms.PictureBox m_pictureBox;
        private System.Windows.Forms.Label m_fittedShadingErrValue;
        private System.Windows.Forms.Label m_fittedShadingErrLabel;
        protected TableLayoutPanel m_layoutPanel;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_exportRefButton = new System.Windows.Forms.Button();
            this.m_statsGrpBox = new System.Windows.Forms.GroupBox();
            this.m_responsivityValue = new System.Windows.Forms.Label();
            this.m_responsivityLabel = new System.Windows.Forms.Label();
            this.m_lastMeasuredValue = new System.Windows.Forms.Label();
            this.m_lastMeasuredLabel = new System.Windows.Forms.Label();
            this.m_refAvailValue = new System.Windows.Forms.Label();
            this.m_refAvailLabel = new System.Windows.Forms.Label();
            this.m_peakCountsValue = new System.Windows.Forms.Label();
            this.m_exposureTimeValue = new System.Windows.Forms.Label();
            this.m_exposureLabel = new System.Windows.Forms.Label();
            this.m_peakCountLabel = new System.Windows.Forms.Label();
            this.m_vtLabel = new System.Windows.Forms.Label();
            this.m_targetIlluminationCombo = new System.Windows.Forms.ComboBox();
            this.m_filterComboBox = new System.Windows.Forms.ComboBox();
            this.m_filterSelectLabel = new System.Windows.Forms.Label();
            this.m_layoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_pictureBox = new System.Windows.Forms.PictureBox();
            this.m_fittedShadingErrLabel = new System.Windows.Forms.Label();
            this.m_fittedShadingErrValue = new System.Windows.Forms.Label();
            this.m_statsGrpBox.SuspendLayout();
            this.m_layoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // m_exportRefButton
            // 
            this.m_exportRefButton.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.m_exportRefButton.Location = new System.Drawing.Point(146, 310);
            this.m_exportRefButton.Name = "m_exportRefButton";
            this.m_exportRefButton.Size = new System.Drawing.Size(121, 23);
            this.m_exportRefButton.TabIndex = 1;
            this.m_exportRefButton.Text = "Export Reference...";
            this.m_exportRefButton.UseVisualStyleBackColor = true;
            this.m_exportRefButton.Click += new System.EventHandler(this.ExportRefButtonClick);
            // 
            // m_statsGrpBox
            // 
            this.m_statsGrpBox.Controls.Add(this.m_fittedShadingErrValue);
            this.m_statsGrpBox.Controls.Add(this.m_fittedShadingErrLabel);
            this.m_statsGrpBox.Controls.Add(this.m_responsivityValue);
            this.m_statsGrpBox.Controls.Add(this.m_responsivityLabel);
            this.m_statsGrpBox.Controls.Add(this.m_lastMeasuredValue);
            this.m_statsGrpBox.Controls.Add(this.m_lastMeasuredLabel);
            this.m_statsGrpBox.Controls.Add(this.m_refAvailValue);
            this.m_statsGrpBox.Controls.Add(this.m_refAvailLabel);
            this.m_statsGrpBox.Controls.Add(this.m_peakCountsValue);
            this.m_statsGrpBox.Controls.Add(this.m_exposureTimeValue);
            this.m_statsGrpBox.Controls.Add(this.m_exposureLabel);
            this.m_statsGrpBox.Controls.Add(this.m_peakCountLabel);
            this.m_statsGrpBox.Location = new System.Drawing.Point(177, 9);
            this.m_statsGrpBox.Name = "m_statsGrpBox";
            this.m_statsGrpBox.Size = new System.Drawing.Size(229, 138);
            this.m_statsGrpBox.TabIndex = 12;
            this.m_statsGrpBox.TabStop = false;
            this.m_statsGrpBox.Text = "Reference Statistics";
            // 
            // m_responsivityValue
            // 
            this.m_responsivityValue.AutoSize = true;
            this.m_responsivityValue.Location = new System.Drawing.Point(92, 97);
            this.m_responsivityValue.Name = "m_responsivityValue";
            this.m_responsivityValue.Size = new System.Drawing.Size(63, 13);
            this.m_responsivityValue.TabIndex = 20;
            this.m_responsivityValue.Text = "<Selected>";
            // 
            // m_responsivityLabel
            // 
            this.m_responsivityLabel.AutoSize = true;
            this.m_responsivityLabel.Location = new System.Drawing.Point(6, 97);
            this.m_responsivityLabel.Name = "m_responsivityLabel";
            this.m_responsivityLabel.Size = new System.Drawing.Size(70, 13);
            this.m_responsivityLabel.TabIndex = 19;
            this.m_responsivityLabel.Text = "Responsivity:";
            // 
            // m_lastMeasuredValue
            // 
            this.m_lastMeasuredValue.AutoSize = true;
            this.m_lastMeasuredValue.Location = new System.Drawing.Point(92, 37);
            this.m_lastMeasuredValue.Name = "m_lastMeasuredValue";
            this.m_lastMeasuredValue.Size = new System.Drawing.Size(117, 13);
            this.m_lastMeasuredValue.TabIndex = 18;
            this.m_lastMeasuredValue.Text = "YYYY-MM-DD HH:MM";
            // 
            // m_lastMeasuredLabel
            // 
            this.m_lastMeasuredLabel.AutoSize = true;
            this.m_lastMeasuredLabel.Location = new System.Drawing.Point(6, 37);
            this.m_lastMeasuredLabel.Name = "m_lastMeasuredLabel";
            this.m_lastMeasuredLabel.Size = new System.Drawing.Size(79, 13);
            this.m_lastMeasuredLabel.TabIndex = 17;
            this.m_lastMeasuredLabel.Text = "Last Measured:";
            // 
            // m_refAvailValue
            // 
            this.m_refAvailValue.AutoSize = true;
            this.m_refAvailValue.Location = new System.Drawing.Point(92, 17);
            this.m_refAvailValue.Name = "m_refAvailValue";
            this.m_refAvailValue.Size = new System.Drawing.Size(21, 13);
            this.m_refAvailValue.TabIndex = 7;
            this.m_refAvailValue.Text = "No";
            // 
            // m_refAvailLabel
            // 
            this.m_refAvailLabel.AutoSize = true;
            this.m_refAvailLabel.Location = new System.Drawing.Point(6, 17);
            this.m_refAvailLabel.Name = "m_refAvailLabel";
            this.m_refAvailLabel.Size = new System.Drawing.Size(53, 13);
            this.m_refAvailLabel.TabIndex = 6;
            this.m_refAvailLabel.Text = "Available:";
            // 
            // m_peakCountsValue
            // 
            this.m_peakCountsValue.AutoSize = true;
            this.m_peakCountsValue.Location = new System.Drawing.Point(92, 77);
            this.m_peakCountsValue.Name = "m_peakCountsValue";
            this.m_peakCountsValue.Size = new System.Drawing.Size(66, 13);
            this.m_peakCountsValue.TabIndex = 5;
            this.m_peakCountsValue.Text = "<Selected>";
            // 
            // m_exposureTimeValue
            // 
            this.m_exposureTimeValue.AutoSize = true;
            this.m_exposureTimeValue.Location = new System.Drawing.Point(92, 57);
            this.m_exposureTimeValue.Name = "m_exposureTimeValue";
            this.m_exposureTimeValue.Size = new System.Drawing.Size(72, 13);
            this.m_exposureTimeValue.TabIndex = 4;
            this.m_exposureTimeValue.Text = "<None Yet>";
            // 
            // m_exposureLabel
            // 
            this.m_exposureLabel.AutoSize = true;
            this.m_exposureLabel.Location = new System.Drawing.Point(6, 57);
            this.m_exposureLabel.Name = "m_exposureLabel";
            this.m_exposureLabel.Size = new System.Drawing.Size(80, 13);
            this.m_exposureLabel.TabIndex = 2;
            this.m_exposureLabel.Text = "Exposure Time:";
            // 
            // m_peakCountLabel
            // 
            this.m_peakCountLabel.AutoSize = true;
            this.m_peakCountLabel.Location = new System.Drawing.Point(6, 77);
            this.m_peakCountLabel.Name = "m_peakCountLabel";
            this.m_peakCountLabel.Size = new System.Drawing.Size(71, 13);
            this.m_peakCountLabel.TabIndex = 3;
            this.m_peakCountLabel.Text = "Peak Counts:";
            // 
            // m_vtLabel
            // 
            this.m_vtLabel.AutoSize = true;
            this.m_vtLabel.Location = new System.Drawing.Point(0, 9);
            this.m_vtLabel.Name = "m_vtLabel";
            this.m_vtLabel.Size = new System.Drawing.Size(88, 13);
            this.m_vtLabel.TabIndex = 9;
            this.m_vtLabel.Text = "Select Objective";
            // 
            // m_targetIlluminationCombo
            // 
            this.m_targetIlluminationCombo.DisplayMember = "Display";
            this.m_targetIlluminationCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_targetIlluminationCombo.FormattingEnabled = true;
            this.m_targetIlluminationCombo.Location = new System.Drawing.Point(4, 26);
            this.m_targetIlluminationCombo.Name = "m_targetIlluminationCombo";
            this.m_targetIlluminationCombo.Size = new System.Drawing.Size(167, 21);
            this.m_targetIlluminationCombo.TabIndex = 13;
            this.m_targetIlluminationCombo.ValueMember = "Value";
            this.m_targetIlluminationCombo.SelectedIndexChanged += (s, e) => UpdateControl();
            // 
            // m_filterComboBox
            // 
            this.m_filterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_filterComboBox.FormattingEnabled = true;
            this.m_filterComboBox.Location = new System.Drawing.Point(4, 82);
            this.m_filterComboBox.Name = "m_filterComboBox";
            this.m_filterComboBox.Size = new System.Drawing.Size(167, 21);
            this.m_filterComboBox.TabIndex = 15;
            // 
            // m_filterSelectLabel
            // 
            this.m_filterSelectLabel.AutoSize = true;
            this.m_filterSelectLabel.Location = new System.Drawing.Point(0, 65);
            this.m_filterSelectLabel.Name = "m_filterSelectLabel";
            this.m_filterSelectLabel.Size = new System.Drawing.Size(65, 13);
            this.m_filterSelectLabel.TabIndex = 14;
            this.m_filterSelectLabel.Text = "Select Filter";
            // 
            // m_layoutPanel
            // 
            this.m_layoutPanel.AutoSize = true;
            this.m_layoutPanel.ColumnCount = 1;
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_layoutPanel.Controls.Add(this.m_exportRefButton, 0, 1);
            this.m_layoutPanel.Controls.Add(this.m_pictureBox, 0, 0);
            this.m_layoutPanel.Location = new System.Drawing.Point(3, 151);
            this.m_layoutPanel.Name = "m_layoutPanel";
            this.m_layoutPanel.RowCount = 2;
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_layoutPanel.Size = new System.Drawing.Size(413, 336);
            this.m_layoutPanel.TabIndex = 16;
            // 
            // m_pictureBox
            // 
            this.m_pictureBox.BackColor = System.Drawing.SystemColors.ControlText;
            this.m_pictureBox.Location = new System.Drawing.Point(3, 3);
            this.m_pictureBox.Name = "m_pictureBox";
            this.m_pictureBox.Size = new System.Drawing.Size(403, 301);
            this.m_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_pictureBox.TabIndex = 2;
            this.m_pictureBox.TabStop = false;
            // 
            // m_fittedShadingErrLabel
            // 
            this.m_fittedShadingErrLabel.AutoSize = true;
            this.m_fittedShadingErrLabel.Location = new System.Drawing.Point(7, 117);
            this.m_fittedShadingErrLabel.Name = "m_fittedShadingErrLabel";
            this.m_fittedShadingErrLabel.Size = new System.Drawing.Size(75, 13);
            this.m_fittedShadingErrLabel.TabIndex = 21;
            this.m_fittedShadingErrLabel.Text = "Fitted Shading";
            // 
            // m_fittedShadingErrValue
            // 
            this.m_fittedShadingErrValue.AutoSize = true;
            this.m_fittedShadingErrValue.Location = new System.Drawing.Point(92, 117);
            this.m_fittedShadingErrValue.Name = "m_fittedShadingErrValue";
            this.m_fittedShadingErrValue.Size = new System.Drawing.Size(60, 13);
            this.m_fittedShadingErrValue.TabIndex = 22;
            this.m_fittedShadingErrValue.Text = "Not Fitted";
            // 
            // ViewReferencesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_layoutPanel);
            this.Controls.Add(this.m_filterComboBox);
            this.Controls.Add(this.m_filterSelectLabel);
            this.Controls.Add(this.m_targetIlluminationCombo);
            this.Controls.Add(this.m_statsGrpBox);
            this.Controls.Add(this.m_vtLabel);
            this.Name = "ViewReferencesControl";
            this.Size = new System.Drawing.Size(420, 491);
            this.m_statsGrpBox.ResumeLayout(false);
            this.m_statsGrpBox.PerformLayout();
            this.m_layoutPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
