/*
 * Holds what a whole-slide scan produced: focus data, a coordinate transform, bright-field and
 * fluorescence overviews, a label image, coverslip, sample and forced-scan masks, the scan region,
 * a pathname and a Guid. Every property but ScanFolder is a plain get and set over its backing
 * field, with no validation and nothing derived, so each field stays at its type default until
 * assigned; Identifier starts as Guid.Empty.
 */
using System;
using FenteRia;
using Mango.Data;

namespace Scanner.Data
{
    public class WholeSlideScan
    {
        #region Private Fields

        private FocusInfo m_focusInfo;
        private CoordinateTransform m_transform;
        private RgbImageWithExtent m_bfOverview;
        private RgbImageWithExtent m_label;
        private MonoImageWithExtent<byte> m_coverslipMask;
        private MonoImageWithExtent<UInt16> m_flOverview;
        private MonoImageWithExtent<byte> m_forceScanRegionMask;
        private MonoImageWithExtent<byte> m_sampleMask;
        private RectangleD m_scanRegion;
        private string m_pathname;
        private Guid m_id;

        #endregion Private Fields

        #region Public Properties

        public FocusInfo FocusInfo
        {
            get { return m_focusInfo; }
            set { m_focusInfo = value; }
        }

        public CoordinateTransform CoordinateTransform
        {
            get { return m_transform; }
            set { m_transform = value; }
        }

        public RgbImageWithExtent BFOverview
        {
            get { return m_bfOverview; }
            set { m_bfOverview = value; }
        }

        public RgbImageWithExtent Label
        {
            get { return m_label; }
            set { m_label = value; }
        }

        public MonoImageWithExtent<byte> CoverslipMask
        {
            get { return m_coverslipMask; }
            set { m_coverslipMask = value; }
        }

        public MonoImageWithExtent<UInt16> FLOverview
        {
            get { return m_flOverview; }
            set { m_flOverview = value; }
        }

        public MonoImageWithExtent<byte> ForceScanRegionMask
        {
            get { return m_forceScanRegionMask; }
            set { m_forceScanRegionMask = value; }
        }

        public MonoImageWithExtent<byte> SampleMask
        {
            get { return m_sampleMask; }
            set { m_sampleMask = value; }
        }

        public RectangleD ScanRegion
        {
            get { return m_scanRegion; }
            set { m_scanRegion = value; }
        }

        public string Pathname
        {
            get { return m_pathname; }
            set { m_pathname = value; }
        }

        /// <summary>
        /// Recomputed from Pathname on each read. GetDirectoryName drops the file name, and
        /// GetFullPath resolves a relative result against the current directory, so
        /// "data/run1/scan.img" gives the absolute path of "data/run1". A null Pathname yields a
        /// null directory and GetFullPath throws, and a bare file name yields an empty directory,
        /// on which GetFullPath also throws.
        /// </summary>
        public string ScanFolder
        {
            get { return System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(Pathname)); }
        }

        /// <summary>
        /// Nothing here generates the Guid, so it remains Guid.Empty until a caller assigns one.
        /// </summary>
        public Guid Identifier
        {
            get { return m_id; }
            set { m_id = value; }
        }

        #endregion Public Properties
    }
}
