/*
 * Lays out a caption label, a track bar and a read-only text box in one row. It re-raises the
 * track bar's value changes as TrackBarValueChangedEvent, with this control as the sender. Callers
 * reach the three inner controls through properties to set their text, range and value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Cyvirel.ImageMath;
using Mango.Data;
using Mango.Widgets;


namespace Mango.Views
{
    public class TrackBarWithTextBoxTool : UserControl
    {
        public TrackBarWithTextBoxTool()
        {
            InitializeComponent();
        }

        public event EventHandler TrackBarValueChangedEvent;
        public Label Label { get { return this.label; } }
        public TrackBar TrackBar { get { return this.trackBar; } }
        public TextBox TextBox { get { return this.m_textBox; } }

        /// <summary>
        /// Forwards the track bar's event args unchanged; nothing is raised while no handler is
        /// attached.
        /// </summary>
        void TrackBar_ValueChanged( object sender, EventArgs e )
        {
            if ( this.TrackBarValueChangedEvent != null )
                TrackBarValueChangedEvent( this, e );
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.m_textBox = new EnterTextBox();
            this.label = new Label();
            this.trackBar = new TrackBar();
            this.tableLayoutPanel = new TableLayoutPanel();
            ( (System.ComponentModel.ISupportInitialize) ( this.trackBar ) ).BeginInit();
            this.tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_textBox
            // 
            this.m_textBox.Anchor = ( (AnchorStyles) ( ( ( AnchorStyles.Top | AnchorStyles.Left ) | AnchorStyles.Right ) ) );
            this.m_textBox.Location = new Point( 228, 3 );
            this.m_textBox.Name = "m_textBox";
            this.m_textBox.ReadOnly = true;
            this.m_textBox.Size = new Size( 40, 20 );
            this.m_textBox.TabIndex = 1;
            this.m_textBox.TabStop = false;
            this.m_textBox.TextAlign = HorizontalAlignment.Right;
            // 
            // label
            // 
            this.label.AutoSize = true;
            this.label.Location = new Point( 3, 0 );
            this.label.Name = "label";
            this.label.Size = new Size( 36, 13 );
            this.label.TabIndex = 6;
            this.label.Text = "Label";
            // 
            // trackBar
            // 
            this.trackBar.Anchor = ( (AnchorStyles) ( ( ( AnchorStyles.Top | AnchorStyles.Left ) | AnchorStyles.Right ) ) );
            this.trackBar.Location = new Point( 45, 3 );
            this.trackBar.Minimum = -100;
            this.trackBar.Name = "trackBar";
            this.trackBar.Size = new Size( 177, 45 );
            this.trackBar.TabIndex = 0;
            this.trackBar.ValueChanged += new EventHandler( this.TrackBar_ValueChanged );
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.AutoSize = true;
            this.tableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel.ColumnCount = 3;
            this.tableLayoutPanel.ColumnStyles.Add( new ColumnStyle() );
            this.tableLayoutPanel.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 100F ) );
            this.tableLayoutPanel.ColumnStyles.Add( new ColumnStyle() );
            this.tableLayoutPanel.Controls.Add( this.m_textBox, 2, 0 );
            this.tableLayoutPanel.Controls.Add( this.trackBar, 1, 0 );
            this.tableLayoutPanel.Controls.Add( this.label, 0, 0 );
            this.tableLayoutPanel.Dock = DockStyle.Fill;
            this.tableLayoutPanel.Location = new Point( 0, 0 );
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 1;
            this.tableLayoutPanel.RowStyles.Add( new RowStyle( SizeType.Percent, 100F ) );
            this.tableLayoutPanel.Size = new Size( 271, 51 );
            this.tableLayoutPanel.TabIndex = 8;
            // 
            // TrackBarWithTextBoxTool
            // 
            this.AutoScaleDimensions = new SizeF( 6F, 13F );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add( this.tableLayoutPanel );
            this.Name = "TrackBarWithTextBoxTool";
            this.Size = new Size( 271, 51 );
            ( (System.ComponentModel.ISupportInitialize) ( this.trackBar ) ).EndInit();
            this.tableLayoutPanel.ResumeLayout( false );
            this.tableLayoutPanel.PerformLayout();
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;
        private EnterTextBox m_textBox;
        private Label label;
        private TrackBar trackBar;
        private TableLayoutPanel tableLayoutPanel;

    } // end class
} // end namespace
