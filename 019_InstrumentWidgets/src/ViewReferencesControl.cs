using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using FenteRia;
using Dralaren.Acquisition;
using Mango.Data;

namespace InstrumentWidgets
{
    /// <summary>
    /// Control for viewing existing reference data and displaying the name or filter name that was last measured
    /// performs a combo box selection change data refresh
    /// </summary>
    public partial class ViewReferencesControl : UserControl
    {
        // Reference data
        private CameraSettings m_cameraSettings;
        private bool m_hasReference;

        #region Public

        /// <summary>
        /// Constructor
        /// </summary>
        public ViewReferencesControl()
        {
            InitializeComponent();

            FittedShadingError = null;
        }

        #region Properties

        /// <summary>
        /// Returns active IObjectiveTunableFilterPair selected from the drop down combo box
        /// </summary>
        protected IObjectiveTunableFilterPair SelectedObjTunableFilterPair
        {
            get { return (IObjectiveTunableFilterPair)m_targetIlluminationCombo.SelectedValue; }
        }

        /// <summary>
        /// Accessors for current camera settings
        /// </summary>
        protected CameraSettings CameraSettings
        {
            set { m_cameraSettings = value; }
            get { return m_cameraSettings; }
        }

        /// <summary>
        /// Accessor for reference data availability
        /// </summary>
        protected virtual bool HasReference
        {
            set { m_hasReference = value; }
            get { return m_hasReference; }
        }

        /// <summary>
        /// Setting null hides both the label and the value; any other value shows them. There is no
        /// getter, so the value cannot be read back.
        /// </summary>
        protected float? FittedShadingError
        {
            set
            {
                bool visible = value != null;
                m_fittedShadingErrLabel.Visible = visible;
                m_fittedShadingErrValue.Visible = visible;
                if (value != null)
                {
                    // The text shows one minus the input, clamped at zero. For example, 0.25 gives
                    // 0.75 and shows "0.75%". An input of 1 or more gives 0, which shows "Not
                    // Fitted".
                    float fittedValue = Math.Max(0f, 1f - value.Value);
                    m_fittedShadingErrValue.Text = fittedValue > 0
                        ? string.Format("{0:N2}%", fittedValue)
                        : "Not Fitted";
                }
            }
        }

        #endregion
     
        #region Virtual methods

        /// <summary>
        /// Display each CR that is a pair of an objective and a tunable filter.
        /// </summary>
        protected virtual List<DisplayPair> ComboBoxDisplayPairs(IEnumerable<IObjectiveTunableFilterPair> objTunableFilterPairs)
        {
            // Pairs are ordered by objective magnification, lowest first. Subclasses can override
            // this to filter or relabel the entries.
            return objTunableFilterPairs.ToList().OrderBy(o => o.Objective.ActualMag).Select(o => new DisplayPair(o, o.DisplayName)).ToList();
        }

        #endregion

        /// <summary>
        /// Initialize the objective combo box, with display and value members being a string tuple of 
        /// the objective name and the tunable filter name. The objective combo box is only used when 
        /// searching for references.
        /// </summary>
        /// <param name="objTunableFilterPairs"></param>
        protected void InitializeObjectiveComboBox(IEnumerable<IObjectiveTunableFilterPair> objTunableFilterPairs)
        {
            var listOfObjTuneFilterPairs = ComboBoxDisplayPairs(objTunableFilterPairs);
            // Binding the data source can raise SelectedIndexChanged, which runs UpdateControl.
            // That in turn calls the subclass update methods.
            m_targetIlluminationCombo.DataSource = listOfObjTuneFilterPairs;
            
            // Default to first entry, if there's any
            if (listOfObjTuneFilterPairs.Count > 0)
                m_targetIlluminationCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// Update the displayed control
        /// </summary>
        public void UpdateControl()
        {
            // The order matters. The extract step runs first so that the details, the picture and
            // HasReference reflect the current selection.
            UpdateExtract();
            UpdateReferenceDetails();
            UpdatePictureBox();
            // The export button is enabled only when the extract step has set HasReference.
            EnableExportRefButton(HasReference);
        }

        #region Virtual methods

        /// <summary>
        /// Find a reference
        /// </summary>
        protected virtual void UpdateExtract()
        {
            // The base class throws. Any subclass that can reach UpdateControl must override this
            // method and the other update methods.
            throw new NotImplementedException("ViewReferences must implement UpdateExtract");
        }

        /// <summary>
        /// Show the details of the reference, if there is one.
        /// </summary>
        protected virtual void UpdateReferenceDetails()
        {
            throw new NotImplementedException("ViewReferences must implement UpdateViewableRefList");
        }

        /// <summary>
        /// Show the reference image.
        /// </summary>
        protected virtual void UpdatePictureBox()
        {
            throw new NotImplementedException("ViewReferences must implement UpdatePictureBox");
        }

        #endregion

        /// <summary>
        /// Enable the Export Reference button
        /// </summary>
        /// <param name="enabled"></param>
        protected void EnableExportRefButton(bool enabled)
        {
            m_exportRefButton.Enabled = enabled;
        }

        /// <summary>
        /// Clear the displayed image
        /// </summary>
        protected void ClearDisplay()
        {
            // This method requires m_pictureBox.Image to be set. It paints over the existing
            // bitmap in place and does not replace it.
            using (Graphics g = Graphics.FromImage(m_pictureBox.Image))
            using (SolidBrush bkbrush = new SolidBrush(Color.Black))
            {
                g.FillRectangle(bkbrush, new Rectangle(0, 0, m_pictureBox.Image.Width, m_pictureBox.Image.Height));
            }
        }

        /// <summary>
        /// Nothing is saved if the dialog is cancelled.
        /// </summary>
        private void ExportRefButtonClick(object sender, EventArgs e)
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = GetExportFilter();
                if (sfd.ShowDialog(this) == DialogResult.OK)
                    SaveReferenceImage(sfd.FileName);
            }
        }

        /// <summary>
        /// Get filter for export reference
        /// </summary>
        /// <returns>filter string</returns>
        protected virtual string GetExportFilter()
        {
            return "All Files(*.*)|*.*";
        }

        /// <summary>
        /// This path skips the file dialog, so a file can be saved without user interaction.
        /// </summary>
        internal void ExportReferenceImage(string filename)
        {
            // just to provide a event handler for unit testing
            SaveReferenceImage(filename);
        }

        /// <summary>
        /// Save the reference image. Must be overriden by derived classes.
        /// </summary>
        /// <param name="filename"></param>
        protected virtual void SaveReferenceImage(string filename)
        {
            throw new NotImplementedException("ViewReferences must implement SaveReferenceImage");
        }

        /// <summary>
        /// Dispose routine
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose bitmap
                if (m_pictureBox.Image != null)
                {
                    // The control disposes the image the picture box holds when it is disposed. An
                    // image assigned to the box should not be shared elsewhere.
                    m_pictureBox.Image.Dispose();
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
