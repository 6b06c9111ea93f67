namespace Mango.Widgets
{
    partial class SelectionStrategyWidget
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ImageBaseThresholdLabel = new System.Windows.Forms.Label();
            this.UseImageBaseGroupCheckBox = new System.Windows.Forms.RadioButton();
            this.GridSelectionLabel = new System.Windows.Forms.Label();
            this.WholeFieldRadioButton = new System.Windows.Forms.RadioButton();
            this.RecommendedFieldAreaLabel = new System.Windows.Forms.Label();
            this.DetailRadioButton = new System.Windows.Forms.RadioButton();
            this.BestFieldOfNumberLabel = new System.Windows.Forms.Label();
            this.BestFieldRadioButton = new System.Windows.Forms.RadioButton();
            this.BestBlockRadioButton = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.Panel();
            this.GridSizeComboBox = new System.Windows.Forms.ComboBox();
            this.EnableGridSelectionCheckBox = new System.Windows.Forms.CheckBox();
            this.ImageBaseThresholdNumericBox = new CyvirelNumericUpDown();
            this.WholeFieldNumericBox = new CyvirelNumericUpDown();
            this.BestBlockNumericBox = new CyvirelNumericUpDown();
            this.BestFieldNumericBox = new CyvirelNumericUpDown();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ImageBaseThresholdNumericBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.WholeFieldNumericBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.BestBlockNumericBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.BestFieldNumericBox)).BeginInit();
            this.SuspendLayout();
            // 
            // ImageBaseThresholdLabel
            // 
            this.ImageBaseThresholdLabel.AutoSize = true;
            this.ImageBaseThresholdLabel.Location = new System.Drawing.Point(312, 27);
            this.ImageBaseThresholdLabel.Name = "ImageBaseThresholdLabel";
            this.ImageBaseThresholdLabel.Size = new System.Drawing.Size(15, 13);
            this.ImageBaseThresholdLabel.TabIndex = 18;
            this.ImageBaseThresholdLabel.Text = "%";
            // 
            // UseImageBaseGroupCheckBox
            // 
            this.UseImageBaseGroupCheckBox.AutoSize = true;
            this.UseImageBaseGroupCheckBox.Location = new System.Drawing.Point(3, 25);
            this.UseImageBaseGroupCheckBox.Name = "UseImageBaseGroupCheckBox";
            this.UseImageBaseGroupCheckBox.Size = new System.Drawing.Size(261, 17);
            this.UseImageBaseGroupCheckBox.TabIndex = 17;
            this.UseImageBaseGroupCheckBox.Text = "Select Blocks where ImageBase Density is Greater Than";
            this.UseImageBaseGroupCheckBox.UseVisualStyleBackColor = true;
            this.UseImageBaseGroupCheckBox.CheckedChanged += new System.EventHandler(this.StrategyActivateHandler);
            // 
            // GridSelectionLabel
            // 
            this.GridSelectionLabel.AutoSize = true;
            this.GridSelectionLabel.Location = new System.Drawing.Point(109, 3);
            this.GridSelectionLabel.Name = "GridSelectionLabel";
            this.GridSelectionLabel.Size = new System.Drawing.Size(231, 13);
            this.GridSelectionLabel.TabIndex = 16;
            this.GridSelectionLabel.Text = "Blocks larger than this block size are Grid Selected";
            // 
            // WholeFieldRadioButton
            // 
            this.WholeFieldRadioButton.AutoSize = true;
            this.WholeFieldRadioButton.Checked = true;
            this.WholeFieldRadioButton.Location = new System.Drawing.Point(3, 1);
            this.WholeFieldRadioButton.Name = "WholeFieldRadioButton";
            this.WholeFieldRadioButton.Size = new System.Drawing.Size(44, 17);
            this.WholeFieldRadioButton.TabIndex = 14;
            this.WholeFieldRadioButton.TabStop = true;
            this.WholeFieldRadioButton.Text = "All";
            this.WholeFieldRadioButton.UseVisualStyleBackColor = true;
            this.WholeFieldRadioButton.CheckedChanged += new System.EventHandler(this.StrategyActivateHandler);
            // 
            // RecommendedFieldAreaLabel
            // 
            this.RecommendedFieldAreaLabel.AutoSize = true;
            this.RecommendedFieldAreaLabel.Location = new System.Drawing.Point(182, 51);
            this.RecommendedFieldAreaLabel.Name = "RecommendedFieldAreaLabel";
            this.RecommendedFieldAreaLabel.Size = new System.Drawing.Size(129, 13);
            this.RecommendedFieldAreaLabel.TabIndex = 12;
            this.RecommendedFieldAreaLabel.Text = "Recommended Block Area";
            // 
            // DetailRadioButton
            // 
            this.DetailRadioButton.AutoSize = true;
            this.DetailRadioButton.Location = new System.Drawing.Point(3, 3);
            this.DetailRadioButton.Name = "DetailRadioButton";
            this.DetailRadioButton.Size = new System.Drawing.Size(207, 17);
            this.DetailRadioButton.TabIndex = 6;
            this.DetailRadioButton.TabStop = true;
            this.DetailRadioButton.Text = "Select Blocks Already Flagged as Detail";
            this.DetailRadioButton.UseVisualStyleBackColor = true;
            this.DetailRadioButton.CheckedChanged += new System.EventHandler(this.StrategyActivateHandler);
            // 
            // BestFieldOfNumberLabel
            // 
            this.BestFieldOfNumberLabel.AutoSize = true;
            this.BestFieldOfNumberLabel.Location = new System.Drawing.Point(182, 28);
            this.BestFieldOfNumberLabel.Name = "BestFieldOfNumberLabel";
            this.BestFieldOfNumberLabel.Size = new System.Drawing.Size(117, 13);
            this.BestFieldOfNumberLabel.TabIndex = 9;
            this.BestFieldOfNumberLabel.Text = "best Blocks per Field";
            // 
            // BestFieldRadioButton
            // 
            this.BestFieldRadioButton.AutoSize = true;
            this.BestFieldRadioButton.Location = new System.Drawing.Point(3, 26);
            this.BestFieldRadioButton.Name = "BestFieldRadioButton";
            this.BestFieldRadioButton.Size = new System.Drawing.Size(125, 17);
            this.BestFieldRadioButton.TabIndex = 7;
            this.BestFieldRadioButton.TabStop = true;
            this.BestFieldRadioButton.Text = "Select the Best 10 ";
            this.BestFieldRadioButton.UseVisualStyleBackColor = true;
            this.BestFieldRadioButton.CheckedChanged += new System.EventHandler(this.StrategyActivateHandler);
            // 
            // BestBlockRadioButton
            // 
            this.BestBlockRadioButton.AutoSize = true;
            this.BestBlockRadioButton.Location = new System.Drawing.Point(3, 49);
            this.BestBlockRadioButton.Name = "BestBlockRadioButton";
            this.BestBlockRadioButton.Size = new System.Drawing.Size(125, 17);
            this.BestBlockRadioButton.TabIndex = 10;
            this.BestBlockRadioButton.TabStop = true;
            this.BestBlockRadioButton.Text = "Select the Best 10 ";
            this.BestBlockRadioButton.UseVisualStyleBackColor = true;
            this.BestBlockRadioButton.CheckedChanged += new System.EventHandler(this.StrategyActivateHandler);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.GridSizeComboBox);
            this.groupBox1.Controls.Add(this.EnableGridSelectionCheckBox);
            this.groupBox1.Controls.Add(this.RecommendedFieldAreaLabel);
            this.groupBox1.Controls.Add(this.DetailRadioButton);
            this.groupBox1.Controls.Add(this.BestFieldOfNumberLabel);
            this.groupBox1.Controls.Add(this.BestBlockNumericBox);
            this.groupBox1.Controls.Add(this.BestFieldRadioButton);
            this.groupBox1.Controls.Add(this.BestBlockRadioButton);
            this.groupBox1.Controls.Add(this.BestFieldNumericBox);
            this.groupBox1.Location = new System.Drawing.Point(17, 48);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(323, 97);
            this.groupBox1.TabIndex = 20;
            // 
            // GridSizeComboBox
            // 
            this.GridSizeComboBox.DisplayMember = "Display";
            this.GridSizeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.GridSizeComboBox.FormattingEnabled = true;
            this.GridSizeComboBox.Location = new System.Drawing.Point(217, 73);
            this.GridSizeComboBox.Name = "GridSizeComboBox";
            this.GridSizeComboBox.Size = new System.Drawing.Size(68, 21);
            this.GridSizeComboBox.TabIndex = 24;
            this.GridSizeComboBox.ValueMember = "Value";
            this.GridSizeComboBox.SelectedIndexChanged += new System.EventHandler(this.StrategyActivateHandler);
            // 
            // EnableGridSelectionCheckBox
            // 
            this.EnableGridSelectionCheckBox.AutoSize = true;
            this.EnableGridSelectionCheckBox.Location = new System.Drawing.Point(3, 75);
            this.EnableGridSelectionCheckBox.Name = "EnableGridSelectionCheckBox";
            this.EnableGridSelectionCheckBox.Size = new System.Drawing.Size(212, 17);
            this.EnableGridSelectionCheckBox.TabIndex = 23;
            this.EnableGridSelectionCheckBox.Text = "Enable Grid Selection at Maximum Magnification";
            this.EnableGridSelectionCheckBox.UseVisualStyleBackColor = true;
            this.EnableGridSelectionCheckBox.CheckedChanged += new System.EventHandler(this.StrategyActivateHandler);
            // 
            // ImageBaseThresholdNumericBox
            // 
            this.ImageBaseThresholdNumericBox.Location = new System.Drawing.Point(259, 25);
            this.ImageBaseThresholdNumericBox.Name = "ImageBaseThresholdNumericBox";
            this.ImageBaseThresholdNumericBox.Size = new System.Drawing.Size(47, 20);
            this.ImageBaseThresholdNumericBox.TabIndex = 19;
            this.ImageBaseThresholdNumericBox.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.ImageBaseThresholdNumericBox.ValueChanged += new System.EventHandler(this.StrategyActivateHandler);
            //
            // WholeFieldNumericBox
            //
            this.WholeFieldNumericBox.Location = new System.Drawing.Point(53, 1);
            this.WholeFieldNumericBox.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.WholeFieldNumericBox.Name = "WholeFieldNumericBox";
            this.WholeFieldNumericBox.Size = new System.Drawing.Size(50, 20);
            this.WholeFieldNumericBox.TabIndex = 15;
            this.WholeFieldNumericBox.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
            this.WholeFieldNumericBox.ValueChanged += new System.EventHandler(this.StrategyActivateHandler);
            // 
            // BestBlockNumericBox
            // 
            this.BestBlockNumericBox.Location = new System.Drawing.Point(129, 49);
            this.BestBlockNumericBox.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.BestBlockNumericBox.Name = "BestBlockNumericBox";
            this.BestBlockNumericBox.Size = new System.Drawing.Size(47, 20);
            this.BestBlockNumericBox.TabIndex = 11;
            this.BestBlockNumericBox.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.BestBlockNumericBox.ValueChanged += new System.EventHandler(this.StrategyActivateHandler);
            // 
            // BestFieldNumericBox
            // 
            this.BestFieldNumericBox.Location = new System.Drawing.Point(129, 26);
            this.BestFieldNumericBox.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.BestFieldNumericBox.Name = "BestFieldNumericBox";
            this.BestFieldNumericBox.Size = new System.Drawing.Size(47, 20);
            this.BestFieldNumericBox.TabIndex = 8;
            this.BestFieldNumericBox.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.BestFieldNumericBox.ValueChanged += new System.EventHandler(this.StrategyActivateHandler);
            // 
            // SelectionStrategyWidget
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ImageBaseThresholdNumericBox);
            this.Controls.Add(this.ImageBaseThresholdLabel);
            this.Controls.Add(this.UseImageBaseGroupCheckBox);
            this.Controls.Add(this.GridSelectionLabel);
            this.Controls.Add(this.WholeFieldNumericBox);
            this.Controls.Add(this.WholeFieldRadioButton);
            this.Controls.Add(this.groupBox1);
            this.Name = "SelectionStrategyWidget";
            this.Size = new System.Drawing.Size(343, 148);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ImageBaseThresholdNumericBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.WholeFieldNumericBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.BestBlockNumericBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.BestFieldNumericBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private CyvirelNumericUpDown ImageBaseThresholdNumericBox;
        private System.Windows.Forms.Label ImageBaseThresholdLabel;
        private System.Windows.Forms.RadioButton UseImageBaseGroupCheckBox;
        private System.Windows.Forms.Label GridSelectionLabel;
        private CyvirelNumericUpDown WholeFieldNumericBox;
        private System.Windows.Forms.RadioButton WholeFieldRadioButton;
        private System.Windows.Forms.Label RecommendedFieldAreaLabel;
        private System.Windows.Forms.RadioButton DetailRadioButton;
        private System.Windows.Forms.Label BestFieldOfNumberLabel;
        private CyvirelNumericUpDown BestBlockNumericBox;
        private System.Windows.Forms.RadioButton BestFieldRadioButton;
        private System.Windows.Forms.RadioButton BestBlockRadioButton;
        private CyvirelNumericUpDown BestFieldNumericBox;
        private System.Windows.Forms.Panel groupBox1;
        private System.Windows.Forms.ComboBox GridSizeComboBox;
        private System.Windows.Forms.CheckBox EnableGridSelectionCheckBox;
    }
}
