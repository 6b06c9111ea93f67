/*
 * Acquires a fluorescent column at one x coordinate over a list of (y, z) sites by overriding the
 * base's hooks. The camera settings take 14 in the third field. Sites convert to YZ counts through
 * the scanner, and the first site becomes a 3D point at the given x. The trigger is set for a
 * plain or a multi-band YZ series. AcquireAndProject hands all of this to AcquireAndProjectImpl.
 */
using System.Collections.Generic;
using System.Linq;
using Mango.Data;
using Scanner.Hardware;
using FenteRia;
using Scanner.Data;
using Scanner.Hardware.Impl;
using Dralaren.Acquisition;

namespace Lego.Hardware.Impl
{
    //==========================================
    //TakeFluorescentScanColHdr definition
    //==========================================
    internal partial class TakeFluorescentScanColHdr : TakeFluorescentScanRowColBase
    {
        //==========================================
        //FLScanCameraSettings
        //==========================================
        public CameraSettings FLScanCameraSettings
        {
            get
            {
                // Exposes the overridden CameraSettings, so callers see the 14 substitution rather
                // than the base values.
                return CameraSettings;
            }
        }
        
        //==========================================
        //CameraSettings
        //==========================================
        protected override CameraSettings CameraSettings
        {
            get
            {
                // Only the third field changes. Gain, offset, speed, binning, ROI and frame
                // averaging are carried over from the base.
                CameraSettings settings = base.CameraSettings;
                return new CameraSettings(settings.Gain,
                    settings.Offset,
                    14,
                    settings.Speed,
                    settings.Binning,
                    settings.ROI,
                    settings.FrameAverageCount);
            }
        }

        //==========================================
        //ConfigureTrigger
        //==========================================
        protected override void ConfigureTrigger(IEnumerable<Pair<int, int>> yzCounts)
        {
            // More than one exposure and filter entry selects the multi-band series, with settings
            // built from every entry. A single entry uses the plain YZ series.
            if (m_exposuresAndFilters.Length > 1)
                //Send the complete multi band settings
                m_trigger.ConfigureYZMultiBandSeries(yzCounts,
                    MakeMultiBandSettings(m_exposuresAndFilters));
            else
                m_trigger.ConfigureYZSeries(yzCounts);
        }

        //==========================================
        //GetSiteCounts
        //==========================================
        protected override IEnumerable<Pair<int, int>> GetSiteCounts(
            List<Pair<double, double>> sites)
        {
            return m_scanner.GetYZCounts(sites);
        }

        //==========================================
        //FirstSite
        //==========================================
        protected override PointD_3D FirstSite(double coord,
            Pair<double, double> firstSite)
        {
            // First is y and Second is z, so x = 100 with site (20, 5) gives the point (100, 20,
            // 5).
            return new PointD_3D(coord, firstSite.First, firstSite.Second);
        }

        //==========================================
        //AcquireAndProject
        //==========================================
        public List<T> AcquireAndProject<T>(double x,
            List<Pair<double, double>> yzSites,
            Scanner.Acquisition.ImagePipelineDelegate<T> projection)
        {
            return AcquireAndProjectImpl(x, yzSites, projection);
        }
    }
}
