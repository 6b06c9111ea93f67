/*
 * Shows a color key for a pseudocolor scheme: a picture box holding a 256-pixel-wide strip of the
 * scheme's lookup-table colors, stretched to fill its cell, above a row with minimum and maximum
 * value labels. The parameterless constructor builds the controls and the strip bitmap, and the
 * other constructor chains to it before applying the scheme, label visibility and label text. The
 * three public properties are write-only setters, and the scheme setter repaints the strip only
 * when the scheme differs from the last one drawn.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using FenteRia;

namespace Mango.Views
{
    public partial class PseudocolorDisplayKey : UserControl
    {
        /// <summary>
        /// Last scheme drawn into the strip; compared by reference so an unchanged scheme is not
        /// redrawn. It starts as no scheme, so the first scheme set (ps_Gray, value 0, included)
        /// draws the strip.
        /// </summary>
        private PseudocolorScheme m_colorScheme = (PseudocolorScheme)(-1);

        #region Constructors

        /// <summary>
        /// Chaining to this() first matters because ColorScheme draws into the picture box image,
        /// which only exists once the parameterless constructor has run.
        /// </summary>
        public PseudocolorDisplayKey(PseudocolorScheme colorScheme, Pair<string, string> rangeLabels, bool showRangeLabels) : this()
        {
            // Layout is suspended so that the three settings below cause a single layout pass when
            // it resumes.
            SuspendLayout ();

                ColorScheme = colorScheme;
                RangeLabelsVisible = showRangeLabels;
                RangeLabels = rangeLabels;

            ResumeLayout ();
        }

        public PseudocolorDisplayKey()
        {
            InitializeComponent();
            // Replaces the designer's image with a blank 256x40 bitmap; ColorScheme later paints
            // into this same bitmap rather than assigning a new one.
            m_colorScalePictureBox.Image = new Bitmap(256, 40, PixelFormat.Format32bppArgb);
            m_colorScalePictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
        }

        #endregion

        #region Public Display Settings

        public PseudocolorScheme ColorScheme
        {
            set
            {
                if (value != m_colorScheme)
                {
                    // The lookup table is first written to a scratch bitmap, one column per table
                    // entry, with each column filled top to bottom in that entry's color, so entry
                    // 0 is the leftmost column and entry 255 the rightmost.
                    using (var rowPixels = new Bitmap(256, 40, PixelFormat.Format32bppRgb))
                    {
                        var palette1 = PaletteHelper.MakeLut(value);
                        for (int i = 0; i < palette1.Length; i++)
                        {
                            for (int j = 0; j < rowPixels.Height; j++)
                            {
                                rowPixels.SetPixel(i, j, palette1[i]);
                            }
                        }

                        var paletteStrip = m_colorScalePictureBox.Image;
                        using (var graphics = Graphics.FromImage(paletteStrip))
                        {
                            // Pixel offset and smoothing are switched off for the copy into the
                            // strip; both bitmaps are 256x40, so the draw is a same-size copy.
                            graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.None;
                            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                            graphics.DrawImage(rowPixels, new Rectangle(Point.Empty, paletteStrip.Size));
                        }
                        // The picture box keeps the same Image object whose pixels changed in
                        // place, so Refresh is what makes the new colors appear.
                        m_colorScalePictureBox.Refresh();
                    }
                    // Recorded only after the draw completes, so if drawing throws, the same
                    // scheme is attempted again on the next set.
                    m_colorScheme = value;
                }
            }
        }

        public Pair<string, string> RangeLabels
        {
            set 
            {
                // First goes to the left-aligned minimum label and Second to the right-aligned
                // maximum label.
                m_colorScaleMinLabel.Text = value.First;
                m_colorScaleMaxLabel.Text = value.Second;
            }
        }

        public bool RangeLabelsVisible
        {
            set
            {
                // Shows or hides the row holding both range labels at once; the color strip itself
                // is unaffected.
                m_colorScaleLabelTable.Visible = value;
            }
        }

        #endregion



    }

    partial class PseudocolorDisplayKey
    {
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components owns the tooltip, which was created with it, so disposing components
            // releases the tooltip too.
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
            components = new Container();
            m_colorScalePictureBox = new PictureBox();
            m_colorScaleMinLabel = new Label();
            m_colorScaleMaxLabel = new Label();
            m_tableLayoutPanel = new TableLayoutPanel();
            m_colorScaleLabelTable = new TableLayoutPanel();
            m_markerToolTip = new ToolTip(components);
            ((System.ComponentModel.ISupportInitialize)(m_colorScalePictureBox)).BeginInit();
            m_tableLayoutPanel.SuspendLayout();
            m_colorScaleLabelTable.SuspendLayout();
            SuspendLayout();
            // 
            // m_colorScalePictureBox
            // 
            m_colorScalePictureBox.Dock = DockStyle.Fill;
            m_colorScalePictureBox.Location = new Point(0, 0);
            m_colorScalePictureBox.Margin = new Padding(0);
            m_colorScalePictureBox.Name = "m_colorScalePictureBox";
            m_colorScalePictureBox.Size = new Size(236, 26);
            m_colorScalePictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            m_colorScalePictureBox.TabIndex = 0;
            m_colorScalePictureBox.TabStop = false;
            m_markerToolTip.SetToolTip(m_colorScalePictureBox, "Image Value");
            // 
            // m_colorScaleMinLabel
            // 
            m_colorScaleMinLabel.Anchor = AnchorStyles.Left;
            m_colorScaleMinLabel.Location = new Point(3, 1);
            m_colorScaleMinLabel.Name = "m_colorScaleMinLabel";
            m_colorScaleMinLabel.Size = new Size(16, 17);
            m_colorScaleMinLabel.TabIndex = 1;
            m_colorScaleMinLabel.Text = "0";
            m_colorScaleMinLabel.TextAlign = ContentAlignment.MiddleLeft;
            m_markerToolTip.SetToolTip(m_colorScaleMinLabel, "Minimum value in color scale");
            // 
            // m_colorScaleMaxLabel
            // 
            m_colorScaleMaxLabel.Anchor = AnchorStyles.Right;
            m_colorScaleMaxLabel.Location = new Point(203, 1);
            m_colorScaleMaxLabel.Margin = new Padding(1, 0, 1, 0);
            m_colorScaleMaxLabel.Name = "m_colorScaleMaxLabel";
            m_colorScaleMaxLabel.Size = new Size(32, 17);
            m_colorScaleMaxLabel.TabIndex = 2;
            m_colorScaleMaxLabel.Text = "10,000";
            m_colorScaleMaxLabel.TextAlign = ContentAlignment.MiddleRight;
            m_markerToolTip.SetToolTip(m_colorScaleMaxLabel, "Maximum value in color scale");
            // 
            // m_tableLayoutPanel
            // 
            m_tableLayoutPanel.AutoSize = true;
            m_tableLayoutPanel.ColumnCount = 1;
            m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            m_tableLayoutPanel.Controls.Add(m_colorScaleLabelTable, 0, 1);
            m_tableLayoutPanel.Controls.Add(m_colorScalePictureBox, 0, 0);
            m_tableLayoutPanel.Dock = DockStyle.Fill;
            m_tableLayoutPanel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            m_tableLayoutPanel.Location = new Point(0, 0);
            m_tableLayoutPanel.Margin = new Padding(0);
            m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            m_tableLayoutPanel.RowCount = 2;
            m_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            m_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 19F));
            m_tableLayoutPanel.Size = new Size(236, 45);
            m_tableLayoutPanel.TabIndex = 3;
            // 
            // m_colorScaleLabelTable
            // 
            m_colorScaleLabelTable.ColumnCount = 2;
            m_colorScaleLabelTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            m_colorScaleLabelTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            m_colorScaleLabelTable.Controls.Add(m_colorScaleMaxLabel, 1, 0);
            m_colorScaleLabelTable.Controls.Add(m_colorScaleMinLabel, 0, 0);
            m_colorScaleLabelTable.Dock = DockStyle.Fill;
            m_colorScaleLabelTable.Location = new Point(0, 26);
            m_colorScaleLabelTable.Margin = new Padding(0);
            m_colorScaleLabelTable.Name = "m_colorScaleLabelTable";
            m_colorScaleLabelTable.RowCount = 1;
            m_colorScaleLabelTable.RowStyles.Add(new RowStyle());
            m_colorScaleLabelTable.Size = new Size(236, 19);
            m_colorScaleLabelTable.TabIndex = 0;
            // 
            // PseudocolorDisplayKey
            // 
            AutoScaleMode = AutoScaleMode.None;
            AutoSize = true;
            Controls.Add(m_tableLayoutPanel);
            Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            Margin = new Padding(0);
            Name = "PseudocolorDisplayKey";
            Size = new Size(236, 45);
            ((System.ComponentModel.ISupportInitialize)(m_colorScalePictureBox)).EndInit();
            m_tableLayoutPanel.ResumeLayout(false);
            m_colorScaleLabelTable.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
