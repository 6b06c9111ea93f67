/*
 * Acquires a slide's label image and brightfield overview. It moves to the label region for the
 * slot and takes the label image, then moves to the slide region and builds focus data from the
 * given height readings and coverslip thickness. An overview column processor then runs as a child
 * task over that region's motion limits. Its mosaic and extent become the brightfield image, the
 * label may be decoded as a barcode, and all three results are stored together in SlideOverview at
 * the end of ProcessImpl.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Lego.Acquisition.Impl;
using Mango.Data;
using Mango.Tiff;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;
using PointD = FenteRia.PointD;


namespace Lego.Acquisition
{
    public class OverviewAcquirerBF : InstrumentTaskWithProgress, IOverviewAcquirerBF
    {
        private readonly ILegoSlideScanner m_scanner;
        private readonly List<HsoReading> m_readings;
        private readonly double m_coverslipThicknessMicrons;
        private readonly LabelTextDecoder.BarcodeFormats m_bcOptions;
        private readonly int m_slot;
        private readonly StageRegionType m_labelType;
        private readonly StageRegionType m_slideType;

        /// <summary>
        /// Placeholder with null images, empty text and a false flag; SlideOverview returns it
        /// until ProcessImpl finishes.
        /// </summary>
        private SlideOverview m_slideOverview = new SlideOverview(null, null, string.Empty, false);

        public OverviewAcquirerBF(ILegoSlideScanner scanner, IEnumerable<HsoReading> hsoStrip, double coverslipThicknessMicrons,
                                  LabelTextDecoder.BarcodeFormats bcOptions, StageRegionType slideType, StageRegionType labelType, int slot)
            : base( InstrumentTaskType.Acquisition, "MethodologyAcquirer", "Acquires methodology scan overview.")
        {
            m_scanner = scanner;
            // The readings are copied into a list here, so later changes to the caller's sequence
            // do not affect focus.
            m_readings = hsoStrip.ToList();
            m_coverslipThicknessMicrons = coverslipThicknessMicrons;
            m_bcOptions = bcOptions;
            m_slot = slot;
            m_slideType = slideType;
            m_labelType = labelType;
        }

        public SlideOverview SlideOverview
        {
            get { return m_slideOverview; }
        }

        #region - InstrumentTaskWithProgress -

        protected override void ProcessImpl()
        {
            FireStatusDetailsEvent("Capturing Overview");
            Log.TraceDebug(TaskUtilities.TaskBreakLine);
            Log.TraceInformation("Beginning Methodology Overview.");

            // A region index is the first region of a type plus the slot. For example, label
            // regions starting at 4 with slot 2 give region 6.
            m_scanner.MoveToRegionCenter(m_scanner.IndexOfFirstRegion(m_labelType) + m_slot);
            var motionExtent = m_scanner.StageInfo.RegionMotionLimits;
            var center = motionExtent.Center();
            // The label image is taken at the horizontal center of the motion limits, at their Y
            // coordinate.
            var pos = new PointD(center.X, motionExtent.Y);
            var labelImage = m_scanner.TakeLabelImage(pos);
            if (Log.IsDebug)
            {
                DirectoryUtils.ValidateFolder(ConfigHelperBase.ConfigFolder);
                var filename = Path.Combine(ConfigHelperBase.ConfigFolder, @"Label.tif");
                Support.WriteRgb(labelImage.Image, filename, false);
            }

            m_scanner.MoveToRegionCenter(m_scanner.IndexOfFirstRegion(m_slideType) + m_slot);
            var coverslipOffset = FocusInfo.CoverSlipFocusOffset(m_coverslipThicknessMicrons, 1.51);
            var focusData = new FocusInfoWithHso(m_coverslipThicknessMicrons, coverslipOffset);
            // An extra positive focus of 0 is used here, unlike AssignFocusInfo, which adds the
            // configured depth.
            focusData.SetCoverSlipMeasurements(m_readings, 0);

            // Motion limits are read again after moving to the slide region, rather than reusing
            // the label region's value.
            var motionExtent2 = new RectangleD(m_scanner.StageInfo.RegionMotionLimits);
            var overviewColumnProcessor = new OverviewColumnProcessorBF(m_scanner, motionExtent2, m_slideType, focusData);
            SubTask = overviewColumnProcessor;
            overviewColumnProcessor.Process(m_cancelToken, ProgressUnits.BF_OVERVIEW);
            SubTask = null;

            Log.TraceInformation("Methodology Overview Complete.");
            var bfImage = new RgbImageWithExtent();
            bfImage.Image = overviewColumnProcessor.Image;
            bfImage.Extent = overviewColumnProcessor.MosaicExtent;
            if (Log.IsDebug)
            {
                var filename = Path.Combine(ConfigHelperBase.ConfigFolder, "overview.levelset.tiff");
                Support.WriteRgb(bfImage.Image, filename, false);
            }

            var good = true;
            var bcText = string.Empty;
            Log.TraceInformation("Decoding Label {0}", m_slot);
            // None skips decoding. Otherwise a failed decode is only logged and the returned text
            // is kept, so the overview is still stored.
            if (m_bcOptions == LabelTextDecoder.BarcodeFormats.None)
            {
                Log.TraceInformation("Label {0} : Barcode decoding skipped, by user settings.", m_slot);
            }
            else
            {
                Log.TraceInformation("Label {0} : Barcode option selected {1}", m_slot, LabelTextDecoder.DisplayName(m_bcOptions));
                bcText = LabelTextDecoder.Decode(labelImage, m_bcOptions);
                if (String.IsNullOrEmpty(bcText))
                {
                    Log.TraceInformation("Label Barcode decode failed.");
                }
                else
                {
                    Log.TraceInformation("Label Barcode is {0}", bcText);
                }
            }

            m_slideOverview = new SlideOverview(labelImage, bfImage, bcText, good);
        }

        #endregion
    }
}
