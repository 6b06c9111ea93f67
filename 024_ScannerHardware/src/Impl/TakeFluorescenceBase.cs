/*
 * Serves as the shared base for fluorescence captures that cycle through a fixed list of exposure
 * and excited-filter pairs. Each image's pair is chosen by its ImageIndex modulo the length of the
 * list. That pair drives both the optional shading compensation and the metadata built for the
 * image. When compensation is requested, the constructor loads one reference extract for each
 * distinct excited filter pair. It always switches the scanner into fluorescence mode.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Scanner.Hardware.Impl
{
    internal abstract partial class TakeFluorescenceBase : TakeImagesBase<VectorizedSlideScanner>
    {
        /// <summary>
        /// Order matters: the entry at position i serves every image whose index modulo the array
        /// length equals i.
        /// </summary>
        protected ExposureExcitedFilterPair[] m_exposuresAndFilters;
        /// <summary>
        /// Null unless compensation was requested. When the list repeats an excited pair, the
        /// entries share one key, and the last load is the one kept.
        /// </summary>
        protected Dictionary<ExcitedFilterPair, FluorescenceReferenceExtract> m_refExtractTable;
        protected bool m_applyCompensation;

        protected TakeFluorescenceBase(VectorizedSlideScanner scanner, IlluminationManager illum, TriggerManager trigger, ITriggeredImagingSensor sensor,
                                        AcqResolution resolution, IEnumerable<ExposureExcitedFilterPair> exposureFilterPairs, Rectangle sensorRoi, bool applyCompensation)
            : base(scanner, illum, trigger, sensor, resolution.ObjectiveName, sensorRoi, resolution.Binning)
        {
            // Must not be empty, because both lookups below take ImageIndex modulo this length.
            m_exposuresAndFilters = exposureFilterPairs.ToArray();
            m_applyCompensation = applyCompensation;
            if (m_applyCompensation)
            {
                m_refExtractTable = new Dictionary<ExcitedFilterPair, FluorescenceReferenceExtract>();
                foreach (var f in m_exposuresAndFilters)
                {
                    ExcitedFilterPair efp = f.ExcitedFilter;
                    m_refExtractTable[efp] = scanner.FluorescenceReferenceStore.GetExtract(scanner.ScopeInfo.GetObjectiveByName(resolution.ObjectiveName), efp, this.CameraSettings, this.ImageReadoutExtent, m_resampleBinning, false);
                }
            }
            m_scanner.SetupForImagingMode(EImagingMode.im_Fluorescence);
        }

        /// <summary>
        /// Returns the extract the constructor loaded for the pair, and throws ArgumentException
        /// for a pair that is not in the table.
        /// </summary>
        public FluorescenceReferenceExtract GetReferenceExtract(ExcitedFilterPair efp)
        {
            if (!m_refExtractTable.ContainsKey(efp))
                throw new System.ArgumentException(StringTable.Get(-524042146));

            return m_refExtractTable[efp];
        }

        protected override Mango.Data.CameraSettings CameraSettings => FluorescentCameraSettings;

        protected void CompensateIfRequested(ImagePipelineInfo info)
        {
            // Whether the table exists decides compensation here. The constructor creates it
            // exactly when applyCompensation is true.
            if (m_refExtractTable != null)
            {
                // local shading compensation
                var efp = GetExcitedFilter(info);
                var refExtract = m_refExtractTable[efp];
                Combine.NormalizeWordInPlaceWithOffset(info.Image, info.ImageSize, info.DarkOffset, refExtract.Array, (byte)refExtract.ShadingCompensationLevel);
            }
        }

        protected FilteredImageInfo<ExcitedFilterPair> MakeFilteredImageInfo(ImagePipelineInfo info, PointD_3D site)
        {
            // Exposure and filter are read from the same modulo position, so the metadata matches
            // the pair used for compensation. Each call stamps the current time and a fresh Guid.
            var exposureMs = GetExposureTime(info);
            var filterInfo = GetExcitedFilter(info);
            var emissFilter = filterInfo.FilterPair;
            return new FilteredImageInfo<ExcitedFilterPair>(filterInfo, exposureMs,
                info.ImageSize, 1, ResampleSettings.Unity, string.Empty, emissFilter.DisplayName, false, EImagingMode.im_Fluorescence, typeof(ushort), CameraSettings,
                EPixelUnitType.pu_Raw,
                RawScalingInfo(new float[] { exposureMs }),
                InstrumentConfiguration, System.DateTime.Now, System.Guid.NewGuid(), ImageOrigin(site));
        }

        #region support

        private ExcitedFilterPair GetExcitedFilter(ImagePipelineInfo info)
        {
            // For example, with three pairs, image indices 0, 1, 2, 3 and 4 map to entries 0, 1,
            // 2, 0 and 1, so the frames cycle through the filters in list order.
            var i = info.ImageIndex % m_exposuresAndFilters.Length;
            return m_exposuresAndFilters[i].ExcitedFilter;
        }

        private float GetExposureTime(ImagePipelineInfo info)
        {
            var i = info.ImageIndex % m_exposuresAndFilters.Length;
            return m_exposuresAndFilters[i].ExposureMs;
        }

        #endregion
    }
}
