/*
 * Holds four scan options: whether label imagery is saved, the sample type, the barcode format and
 * the acquisition resolution. Each is a plain get/set property over a private field, with no
 * validation or change notification.
 */
using Scanner.Data;

namespace Lego.Core
{
    public class CodexScanAdvancedSettings
    {
        private bool m_saveLabelImagery;
        public bool SaveLabelImagery
        {
            get { return m_saveLabelImagery; }
            set { m_saveLabelImagery = value; }
        }

        /// <summary>
        /// Nothing is initialized, so a new instance has SaveLabelImagery false, SelectedSampleType
        /// null and both enums at their zero value.
        /// </summary>
        private string m_selectedSampletype;
        public string SelectedSampleType
        {
            get { return m_selectedSampletype; }
            set { m_selectedSampletype = value; }
        }

        private LabelTextDecoder.BarcodeFormats m_selectedBarcode;
        public LabelTextDecoder.BarcodeFormats SelectedBarcode
        {
            get { return m_selectedBarcode; }
            set { m_selectedBarcode = value; }
        }

        private AcqResolution m_selectedAcqResolution;
        public AcqResolution SelectedScanResolution
        {
            get { return m_selectedAcqResolution; }
            set { m_selectedAcqResolution = value; }
        }
    }
}
