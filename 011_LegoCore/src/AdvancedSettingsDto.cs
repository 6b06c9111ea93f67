/*
 * Carries advanced scan settings to the UI layer as a read-only snapshot: every value is fixed by
 * the constructor and exposed through getters with private setters.
 */
using Lego.Core;
using Mango.Data;
using Scanner.Data;
using System.Collections.Generic;
using System.Windows;

namespace Lego.Core
{
    using LibTIFF = global::LibTIFF.CompressionType;
    /// <summary>
    /// DTO for data needed by the advanced settings UI layer.
    /// </summary>
    public class AdvancedSettingsDto
    {
        private SaturationProtectionType m_spt;
        private bool m_isTma;
        /// <summary>
        /// LibTIFF here is the in-namespace alias for LibTIFF.CompressionType, not the namespace
        /// itself.
        /// </summary>
        private LibTIFF m_compType;
        private int m_jpegQuality;
        private ExcitedFilterPair m_focusBand;
        /// <summary>
        /// The constructor always overwrites this initializer, and its parameter also defaults to
        /// CytAssist.
        /// </summary>
        private EImagingMode m_imagingMode = EImagingMode.CytAssist;

        private IEnumerable<ExcitedFilterPair> m_availableBands;

        /// <summary>
        /// The focus band and available bands default to null, so consumers must handle their
        /// absence.
        /// </summary>
        public AdvancedSettingsDto(SaturationProtectionType spt, bool isTma, LibTIFF compType, int jpegQuality, ExcitedFilterPair focusBand = null, IEnumerable<ExcitedFilterPair> availableBands = null, EImagingMode imagingMode = EImagingMode.CytAssist)
            
        {
            SatProtectionType = spt;
            IsTma = isTma;
            CompressionType = compType;
            JpegQuality = jpegQuality;
            FocusBand = focusBand;
            AvailableFocusBands = availableBands;
            ImagingMode = imagingMode;
        }

        public SaturationProtectionType SatProtectionType { get { return m_spt; } private set { m_spt = value; } }

        public bool IsTma { get { return m_isTma; }  private set { m_isTma = value; } }

        public LibTIFF CompressionType { get { return m_compType; } private set { m_compType = value; } }

        public int JpegQuality { get { return m_jpegQuality; } private set { m_jpegQuality = value; } }

        public EImagingMode ImagingMode
        { 
            get { return m_imagingMode; }
            private set { m_imagingMode = value; }
        }

        public ExcitedFilterPair FocusBand { get { return m_focusBand; } private set { m_focusBand = value; } }

        /// <summary>
        /// Returns the same sequence object passed to the constructor, or null when none was given.
        /// </summary>
        public IEnumerable<ExcitedFilterPair> AvailableFocusBands { get { return m_availableBands; } private set { m_availableBands = value; } }
    }
}
