#region Module Description

//==============================================================================
///<summary>
/// Class to display and manage fluorescence references.
///</summary>
//==============================================================================

#endregion //Module Description

#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using Dralaren.Acquisition;

using Mango.Data;
using Mango.Views;
using Mango.Tiff;

using FenteRia;


#endregion //Using Directives

namespace InstrumentWidgets
{
	/// <summary>
	/// Class to display and manage fluorescence references.
	/// </summary>
	public class ViewFLReferencesControl : ViewReferencesControl
	{
		#region Private Declarations
		/// <summary>
		/// Shows a stored fluorescence reference image and its details inside a Windows Forms
		/// control built on ViewReferencesControl. InitializeViewControl stores the reference store
		/// and camera settings, sizes the picture box bitmap, then fills the objective and filter
		/// combo boxes. Filling the filter box selects its first item, and any filter selection
		/// change calls UpdateControl. UpdateExtract sets m_currentFLRef and HasReference from the
		/// selected objective, filter and tunable-filter state, and UpdateReferenceDetails and
		/// UpdatePictureBox read both, so it must run before them. SaveReferenceImage fetches the
		/// same extract again and writes it to a file.
		/// </summary>
		private FluorescenceReferenceStore m_flStore;
		/// <summary>
		/// Extract loaded by the last successful UpdateExtract; it is left unchanged when no
		/// reference exists, so read it only while HasReference is true.
		/// </summary>
		private FluorescenceReferenceExtract m_currentFLRef;
		/// <summary>
		/// Disposed together with the control when it is not null.
		/// </summary>
		private IContainer components;

		#endregion //Private Declarations


		#region Public Operations

		/// <summary>
		/// Constructs a new instance of this class.
		/// </summary>
		public ViewFLReferencesControl()
		{
			// Hooks up the filter selection handler, which has to happen before the filter box is
			// filled so that selecting the first filter triggers an update.
			this.InitializeComponent();
		}
		#endregion //Public Operations

        #region Protected Operations

		protected ExcitedFilterPair SelectedExcitedFilter 
		{ 
			// Returns null when nothing is selected, for example after an empty filter list.
			get { return (ExcitedFilterPair)this.m_filterComboBox.SelectedItem; } 
		}

		#endregion //Protected Operations
		
		#region Public Operations

        /// <summary>
        /// Initializes this UI.
        /// </summary>
        [Obsolete("Use signature based on ExcitedFilterPairs instead")]
        public void InitializeViewControl(FluorescenceReferenceStore flStore, CameraSettings cameraSettings, IEnumerable<IObjectiveTunableFilterPair> objTunableFilterPairs, IEnumerable<Mango.Data.FilterPair> filters)
        {
            // Wraps each FilterPair as an ExcitedFilterPair with a second argument of 0 and passes
            // the result to the ExcitedFilterPair overload, which does all the work.
            this.InitializeViewControl(flStore, cameraSettings, objTunableFilterPairs, filters.Select((FilterPair filter) => new ExcitedFilterPair(filter, 0)));
        }

        /// <summary>
        ///Helper function to convert FluoresencenFilterPair to ExcitedFilterPair.
        /// </summary>
        /// <param name="filters">collection of filters</param>
        [Obsolete("Use signature based on ExcitedFilterPairs instead")]
        public void InitializeFilterComboBox(IEnumerable<Mango.Data.FilterPair> filters)
        {
            // Same wrapping as above, delegating to the ExcitedFilterPair overload.
            this.InitializeFilterComboBox(filters.Select((FilterPair filter) => new ExcitedFilterPair(filter, 0)));
        }
        
        /// <summary>
        /// Initializes this control.
        /// </summary>
        /// <param name="flStore">Store of fluorescence references.</param>
        /// <param name="cameraSettings">Camera settings selected for display.</param>
        /// <param name="objTunableFilterPairs">Collection of objective turret settings.</param>
        /// <param name="filters">Collection of excitation filter settings.</param>
        public void InitializeViewControl(FluorescenceReferenceStore flStore, CameraSettings cameraSettings, IEnumerable<IObjectiveTunableFilterPair> objTunableFilterPairs, IEnumerable<ExcitedFilterPair> filters)
        {
			// The store is set before the combo boxes are filled, because selecting the first
			// filter raises the change event, which can reach UpdateExtract and read m_flStore.
			m_flStore = flStore;
			this.CameraSettings = cameraSettings;

            // Determine the needed size of the System.Windows.Forms.PictureBox, based on the specified camera settings
            // Create a bitmap of that size and assign it to the picture box.
			Rectangle roi = this.CameraSettings.ROI.DivideBy(this.CameraSettings.Binning);
            // The bitmap size comes from the ROI after DivideBy with the binning; the 24bpp RGB
            // format allows UpdatePictureBox to draw into it through Graphics.FromImage.
            this.m_pictureBox.Image = new Bitmap(roi.Width, roi.Height, PixelFormat.Format24bppRgb);

            // Objectives are filled before filters, since the filter change handler reads
            // SelectedObjTunableFilterPair.
            this.InitializeObjectiveComboBox(objTunableFilterPairs);
            this.InitializeFilterComboBox(filters);
        }
        #endregion //Public Operations

        #region Protected Operations

        /// <summary>
        /// AddRange adds to the existing items, so a second call adds the filters again. IDString
        /// is the displayed text. Selecting index 0 raises SelectedIndexChanged and refreshes the
        /// view; an empty list leaves nothing selected.
        /// </summary>
        public void InitializeFilterComboBox(IEnumerable<ExcitedFilterPair> filters)
        {
            m_filterComboBox.DisplayMember = nameof(ExcitedFilterPair.IDString);
            System.Windows.Forms.ComboBox.ObjectCollection items = this.m_filterComboBox.Items;
            ExcitedFilterPair[] filterItems = filters.ToArray<ExcitedFilterPair>();
            items.AddRange(filterItems);
            if (this.m_filterComboBox.Items.Count > 0)
            {
                this.m_filterComboBox.SelectedIndex = 0;
            }
        }

        #endregion //Protected Operations
        #region Event Handlers

        private void m_filterComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.UpdateControl();
		}

		#endregion //Event Handlers

		#region Protected Operations
		protected override void UpdateExtract()
		{
            // The objective, excited filter and tunable-filter flag used for this lookup are the
            // same keys passed to GetExtract below.
            if (m_flStore.ContainsReferenceFor(this.SelectedObjTunableFilterPair.Objective, this.SelectedExcitedFilter,
                this.SelectedObjTunableFilterPair.TunableFilterEngaged))
            {
				// retrieve reference extract from the fluorescence reference store
                m_currentFLRef = m_flStore.GetExtract(SelectedObjTunableFilterPair.Objective, SelectedExcitedFilter,
                                                       CameraSettings, Rectangle.Empty, 1,
                                                       this.SelectedObjTunableFilterPair.TunableFilterEngaged);
                this.HasReference = true;
            }
            else
            {
                // The old m_currentFLRef stays in place but is not read while this is false.
                this.HasReference = false;
            }
        }

        protected override void UpdateReferenceDetails()
		{
            if (this.HasReference)
			{
				this.m_refAvailValue.Text = StringUtil.YES_TEXT;
				// One decimal place, so an exposure of 12.345 is shown as "12.3 ms"; the decimal
				// separator depends on the current culture.
				this.m_exposureTimeValue.Text = this.m_currentFLRef.ExposureMs.ToString("F1") + " ms";
                this.m_peakCountsValue.Text = this.m_currentFLRef.CentralSignalLevel.ToString("F1");
                // The pattern gives the day, abbreviated month name, two-digit year and a 24-hour
                // time whose hour has no leading zero.
                this.m_lastMeasuredValue.Text = this.m_currentFLRef.AcquiredTime.ToString("dd-MMM-yy H:mm");
				this.m_responsivityValue.Text = m_currentFLRef.NormalizedResponse.FormatSignificant(3);
			}
			else
			{
				// Every detail field is blanked so values from a previous selection do not remain
				// on screen.
				this.m_refAvailValue.Text		= StringUtil.NO_TEXT;
				this.m_exposureTimeValue.Text	= string.Empty;
				this.m_peakCountsValue.Text		= string.Empty;
				this.m_lastMeasuredValue.Text	= string.Empty;
				this.m_responsivityValue.Text	= string.Empty;
			}
		}

		protected override void UpdatePictureBox()
		{
            if (this.HasReference)
            {
                // The extract's byte array becomes a temporary bitmap that is drawn at the
                // top-left of the picture box image; the using blocks dispose of both the bitmap
                // and the Graphics afterwards.
                using (Bitmap bitmap = this.m_currentFLRef.Array.ConvertByteArrayToBitmap())
                {
                    using (Graphics g = Graphics.FromImage(this.m_pictureBox.Image))
                    {
                        g.DrawImage(bitmap, Point.Empty);
                    }
                }
            }
            else
            {
                this.ClearDisplay();
            }
			// Repaints whether the image was drawn or cleared.
			this.Refresh();
		}

		protected override void SaveReferenceImage(string filename)
		{
            IObjectiveTunableFilterPair otf = this.SelectedObjTunableFilterPair;
            // The extract is fetched again for the current selection instead of reusing
            // m_currentFLRef.
            if (m_flStore.ContainsReferenceFor(otf.Objective, this.SelectedExcitedFilter, otf.TunableFilterEngaged))
            {
                FluorescenceReferenceExtract imageAry = m_flStore.GetExtract(otf.Objective, this.SelectedExcitedFilter, this.CameraSettings, Rectangle.Empty, 1, this.SelectedObjTunableFilterPair.TunableFilterEngaged);
                // Writes the byte array to the file, passing null for the string and spatial
                // reference arguments.
                Support.Write<byte>(imageAry.Array, filename, (string)null, (Support.SpatialReference)null);
            }
            else
            {
                // The message names the objective, the excited band and "Tunable" or "None" for
                // the tunable-filter state.
                throw new InvalidOperationException(	//Should not reach this.
                    string.Format(CultureInfo.CurrentCulture,
                    "No reference with desired settings: {0}, {1}, {2}",
                    otf.Objective.Name, this.SelectedExcitedFilter.ExcitedBand,
                    otf.TunableFilterEngaged ? "Tunable" : "None"));
            }
        }
		#endregion //Protected Operations

		#region IDisposable

		protected override void Dispose(bool disposing)
		{
			// components is disposed only on an explicit Dispose call, not when the finalizer
			// runs.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion //IDisposable

		#region Private Operations

		/// <summary>
		/// Method to initialize the controls.
		/// </summary>
		private void InitializeComponent()
		{
            ((ISupportInitialize)this.m_pictureBox).BeginInit();
			this.SuspendLayout();
			// 
			// m_filterComboBox
			// 
			this.m_filterComboBox.SelectedIndexChanged += new EventHandler(this.m_filterComboBox_SelectedIndexChanged);
			// 
			// ViewFLReferencesControl
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Name = "ViewFLReferencesControl";
            ((ISupportInitialize)this.m_pictureBox).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion //Private Operations
	}
}
