/*
 * Extension methods that classify a slide from its frame descriptors. The scanner-family checks
 * match lookup strings against the first frame's acquisition-software text. The remaining checks
 * look at per-frame flags, or at the first NumberOfBands frames. Every method returns false, or
 * null for AcquisitionSoftware, when the slide or its frame list is missing.
 */
using System;
using System.Linq;

namespace PelbeTor
{
    public static class DRALARENSlideInfoUtils
    {
        #region Methods
        public static string AcquisitionSoftware(this DRALARENSlideInfo slideInfo)
        {
            if (slideInfo != null && slideInfo.FrameInfo != null && slideInfo.FrameInfo.Count != 0)
            {
                return slideInfo.FrameInfo[0].AcquisitionSoftware;
            }

            return null;
        }

        public static bool IsVectra3Scan(this DRALARENSlideInfo slideInfo)
        {
            string software = AcquisitionSoftware(slideInfo);
            if (software != null && software.Contains(d.cq(55871789)))
            {
                // The key excluded here is one that IsPolarisScan accepts, so software matching
                // both counts as Polaris rather than Vectra 3.
                return !software.Contains(d.cq(55871774));
            }

            return false;
        }

        public static bool IsPolarisScan(this DRALARENSlideInfo slideInfo)
        {
            var software = AcquisitionSoftware(slideInfo);
            return software != null && (software.Contains(d.cq(55871774)) || software.Contains(d.cq(55871752)) || software.Contains(d.cq(55871748)));
        }

        public static bool IsFusionScan(this DRALARENSlideInfo slideInfo)
        {
            var software = AcquisitionSoftware(slideInfo);
            return software != null && (software.Contains(d.cq(55871976)) || software.Contains(d.cq(55871973)));
        }

        public static bool IsPhenoCyclerFusionScan(this DRALARENSlideInfo slideInfo)
        {
            bool objectiveMatches;
            if (IsFusionScan(slideInfo))
            {
                var firstFrame = slideInfo.FrameInfo[0];
                // Requires a Fusion scan, a matching objective name, and three markers in the base
                // frame's scan profile; the non-short-circuit & evaluates both sides.
                objectiveMatches = firstFrame.Objective.Equals(d.cq(55871952), StringComparison.InvariantCultureIgnoreCase);
                var scanProfile = firstFrame.ScanProfile;
                return objectiveMatches & (scanProfile.Contains(d.cq(55871949)) && scanProfile.Contains(d.cq(55871913)) && scanProfile.Contains(d.cq(55871889)));
            }

            return false;
        }

        public static bool IsCodexScan(this DRALARENSlideInfo slideInfo)
        {
            string software = AcquisitionSoftware(slideInfo);
            // The software string is lower-cased first, so this match ignores case, unlike the
            // other family checks.
            return software != null && software.ToLowerInvariant().Contains(d.cq(55871875));
        }

        public static bool IsAFSubtracted(this DRALARENSlideInfo slideInfo)
        {
            if (slideInfo != null && slideInfo.FrameInfo != null)
            {
                // True if any frame of any kind is flagged as autofluorescence-subtracted.
                return slideInfo.FrameInfo.Any(a => a.AutofluorescenceSubtracted);
            }

            return false;
        }

        public static bool HasCameraInfo(this DRALARENSlideInfo slideInfo)
        {
            if (slideInfo != null && slideInfo.FrameInfo != null)
            {
                // Only the first NumberOfBands frames, the full-resolution bands, are checked;
                // thumbnail, reduced and other frames are ignored.
                return slideInfo.FrameInfo.Take(slideInfo.NumberOfBands).All(a => a.CameraSettings != null);
            }

            return false;
        }

        public static bool HasExposureInfo(this DRALARENSlideInfo slideInfo)
        {
            if (slideInfo != null && slideInfo.FrameInfo != null)
            {
                // As with the camera check, only the full-resolution band frames need a positive
                // exposure time.
                return slideInfo.FrameInfo.Take(slideInfo.NumberOfBands).All(a => a.ExposureTime > 0);
            }

            return false;
        }
        #endregion
    }
}
