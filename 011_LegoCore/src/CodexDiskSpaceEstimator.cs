/*
 * Estimates the disk space in MB that a run will need, from each enabled sample's channel count,
 * cycle count, saturation protection type and scan binning. The constructor validates the settings
 * so that GetEstimatedDiskSpaceMB can sum over them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lego.Data;
using Scanner.Data;

namespace Lego.Core
{
    public class CodexDiskSpaceEstimator : IEstimateDiskSpace
    {
        private readonly List<SampleSettings> settingsList;

        /// <summary>
        /// Collects sample 1 then sample 2 settings, keeping only enabled samples, and rejects a
        /// null description or a binning other than 1 or 2.
        /// </summary>
        public CodexDiskSpaceEstimator(RunExperimentDto experimentDto)
        {
            // throw exceptions when we get into states that we ought never to get into.
            if (!experimentDto.UsingSample1 && !experimentDto.UsingSample2)
            {
                throw new ArgumentException("Neither sample is enabled. Should never get this far into running this codex experiment.");
            }
            this.settingsList = new List<SampleSettings>();
            if (experimentDto.UsingSample1)
            {
                this.settingsList.Add(experimentDto.Sample1Settings);
            }
            if (experimentDto.UsingSample2)
            {
                this.settingsList.Add(experimentDto.Sample2Settings);
            }
            if (this.settingsList.Any(e => e.ExpDescription == null))
            {
                throw new ArgumentException("ExpDescription cannot be null.");
            }
            if (this.settingsList.Any(e => e.ExpDescription.Binning != 1 && e.ExpDescription.Binning != 2)) // this scanner only supports binning 2 or 1.
            {
                throw new ArgumentException("ExpDescription must have binning of either 1 or 2.");
            }
        }

        /// <summary>
        /// Example with assumed 100 MB 16-bit and 50 MB 8-bit planes, 4 channels, 10 cycles and no
        /// progressive full well: raw 100*4*19 = 7600, final 50*4*9 = 1800, total 9400, which at
        /// binning 1 becomes 37600.
        /// </summary>
        public ulong GetEstimatedDiskSpaceMB()
        {
            ulong result = 0;
            ulong imgPlaneMB16bits = (ulong)ConfigHelper.ImagePlaneMB16Bits;
            ulong imgPlaneMB8bits = (ulong)ConfigHelper.ImagePlaneMB8Bits;
            foreach (var ss in this.settingsList)
            {
                ulong numChan = (ulong)ss.ExpDescription.Channels.Length;
                // Progressive full well keeps final images at 16 bits; other types use 8-bit
                // planes.
                ulong planeSize = ss.SaturationProtectionType == Scanner.Data.SaturationProtectionType.ProgressiveFullWell ?
                                imgPlaneMB16bits : imgPlaneMB8bits;
                // Raw images are always counted at 16 bits, for 2*cycles-1 planes per channel.
                ulong rawUncorrectedSize = imgPlaneMB16bits * numChan * (ulong)((ss.ExpDescription.TotalCycleCount * 2) - 1);
                ulong finalImageSize = planeSize * numChan * (ulong)(ss.ExpDescription.TotalCycleCount - 1);
                ulong sampTotal = rawUncorrectedSize + finalImageSize;
                byte scanBinning = ss.ExpDescription.ScanResolution.Binning;
                result += scanBinning == 2 ? sampTotal : sampTotal * 4; // assuming unbinned is 2X2, these scan resolutions do not support unbinned (2x1 or 1x2 either)
            }
            return result;
        }
    }
}
