using System.ComponentModel;
using System.Windows.Forms;

namespace Mango.Views
{
    partial class PseudocolorDisplayKey
    {
        private System.ComponentModel.IContainer components = null;
        private PictureBox m_colorScalePictureBox;
        private Label m_colorScaleMinLabel;
        private Label m_colorScaleMaxLabel;
        private TableLayoutPanel m_tableLayoutPanel;
        private TableLayoutPanel m_colorScaleLabelTable;
        private ToolTip m_markerToolTip;
    }
}
