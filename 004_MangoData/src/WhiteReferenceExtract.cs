using Cyvirel.ImageMath;
using FenteRia;
using Mango.Resources;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Mango.Data
{
    /// <summary>
    ///  A record of an imaging white reference extracted from a store using a given 
    ///  camera that is a subset of the the images and spectral bases of the corresponding
    ///  record in the store.
    /// </summary>
    /// <remarks>
    ///  Intended for archiving with experiments, and so is deserialized from JSON
    /// </remarks>
    public class WhiteReferenceExtract : IValueEqualityComparable<WhiteReferenceExtract>
    {
        #region Public Properties

        /// <summary>
        /// The indices are height, width and channel, with one channel per rule wavelength.
        /// </summary>
        public byte[, ,] Array { get; private set; }

        /// <summary>
        ///  The signal target level that the extract was processed to, and corresponding to 
        ///  <see cref="SpectralBases"/> exposure times, that will produce referenced stain
        ///  absortance images as close as possible to the but not exceeding the digital
        ///  <seealso cref="Array">reference images</seealso>.
        /// </summary>
        public byte TargetSignalLevel { get; private set; }

        /// <summary>
        ///  These exposures are contained in the disjoint bases
        /// </summary>
        public float[] ExposureMs
        {
            get
            {
                return SpectralBases.ExposureTimes();
            }
        }

        /// <summary>
        /// These wavelengths are copied out of the disjoint bases
        /// </summary>
        public float[] Wavelengths
        {
            get
            {
                return SpectralBases.Wavelengths();
            }
        }

        public SpectralSegmentBasis[] SpectralBases { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public DateTime AcquiredTime { get; private set; }

        /// <summary>
        /// Formatted with the current culture, so the text, and therefore ValueEquals, can differ
        /// between machines with different culture settings.
        /// </summary>
        public string Acquired { get { return AcquiredTime.ToString(); } }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Returns a new extract whose every exposure is multiplied by byFactor. Array is shared
        /// with this instance, not copied, and the bases are deep-copied before the new exposures
        /// are attached.
        /// </summary>
        public WhiteReferenceExtract DerateExposure(double byFactor)
        {
            var exposeDerateF = SpectralBases.Select(a => a.Exposure.Select(b => (float)(b * byFactor)).ToArray()).ToList();
            return new WhiteReferenceExtract
            {
                Array = Array,
                TargetSignalLevel = TargetSignalLevel,
                SpectralBases = SpectralBases
                                    .Zip(exposeDerateF, (a, b) => new SpectralSegmentBasis(a.DeepCopy(), b))
                                    .ToArray(),
                Name = string.Format(Localizations.InsertNameHere+ "(exposure x {0})", Name),
                Description = string.Format(Localizations.InsertDescriptionHere + " (exposure x {0})", Description),
                AcquiredTime = AcquiredTime
            };
        }

        public bool ValueEquals(WhiteReferenceExtract other)
        {
            // TargetSignalLevel and Wavelengths are not compared, so extracts that differ only in
            // these count as equal. A null other throws NullReferenceException.
            return ArrayUtil.ElementsEqual<float>(ExposureMs, other.ExposureMs)
                && Name == other.Name
                && Description == other.Description
                && Acquired == other.Acquired
                && (Array == other.Array || Array.ElementsEqual(other.Array));
        }

        #endregion Public Methods

        #region Internal Methods

        internal static WhiteReferenceExtract CreateExtract<T>(WhiteReferenceStore.WhiteReference whiteReference, CameraSettings cameraSettings, IEnumerable<T> spectralRules, int targetSignalLevel, LampResponse lampResponse) where T : SpectralSegmentRules
        {
            // Incompatible rules would make the First lookups and wavelength scans below fail, so
            // they are rejected here with an ArgumentException.
            if (!whiteReference.CompatibleWith(cameraSettings, spectralRules)) throw new ArgumentException(Localizations.NotAValidCubeForThisCamera);
            var array = extractAndDupRegion(whiteReference.SpectralBases, whiteReference.Array, spectralRules, cameraSettings);
            var extract = new WhiteReferenceExtract
            {
                Array = array,
                SpectralBases = createSpectralBases(whiteReference.SpectralBases, spectralRules, cameraSettings, whiteReference.LampDriveLevel, targetSignalLevel, lampResponse)
            };

            Log.TraceInformation(Localizations.IgnoringTargetSignalAndCalibratingForLampRespone, targetSignalLevel, whiteReference.LampDriveLevel);
            string exposures = StringUtil.ConcatenateEnglish(extract.SpectralBases.ExposureTimes().Select(a => a.ToString("F4")), false);
            Log.TraceInformation(Localizations.CalibratedExposureTimes, exposures);

            // The extract keeps the store's target level, not the targetSignalLevel argument,
            // which only affects the exposures when a lamp response is given.
            extract.TargetSignalLevel = whiteReference.TargetSignalLevel;
            extract.Name = whiteReference.Name;
            extract.Description = whiteReference.Description;
            extract.AcquiredTime = whiteReference.AcquiredTime;
            return extract;
        }

        internal static float[] GetExposureTimes<T>(WhiteReferenceStore.WhiteReference whiteReference, CameraSettings cameraSettings, IEnumerable<T> spectralRules, int targetSignalLevel, LampResponse lampResponse) where T : SpectralSegmentRules
        {
            // Computes the same exposures as CreateExtract without extracting image planes.
            var exposures = createSpectralBases(whiteReference.SpectralBases, spectralRules, cameraSettings, whiteReference.LampDriveLevel, targetSignalLevel, lampResponse).ExposureTimes();
            Log.TraceInformation(Localizations.IgnoringTargetSignalAndCalibratingForLampRespone, targetSignalLevel, whiteReference.LampDriveLevel);
            string exposures_string = StringUtil.ConcatenateEnglish(exposures.Select(a => a.ToString("F4")), false);
            Log.TraceInformation(Localizations.CalibratedExposureTimes, exposures_string);
            return exposures;
        }

        #endregion Internal Methods

        #region Private Methods

        private static SpectralSegmentBasis[] createSpectralBases<T>(SpectralSegmentBasis[] ssb, IEnumerable<T> spectralRules, CameraSettings cameraSettings, int driveLevel, int targetSignalLevel, LampResponse lampResponse) where T : SpectralSegmentRules
        {
            var ssbOut = new List<SpectralSegmentBasis>();
            // Binning averages binning² pixels into one, so the exposure is divided by the pixel
            // count it combines; binning 2 gives a divisor of 4. With no camera settings the
            // divisor is 1.
            var binning = cameraSettings != null ? (float)cameraSettings.Binning * cameraSettings.Binning : 1;
            SpectralSegmentBasis[] ssbPreNorm = null;

            //Calibrate to the response of the lamp if one is provided.
            if (lampResponse != null)
            {
                //Find normalized lamp intensities at the two lamp drive levels
                var respA = lampResponse.GetResponse(driveLevel, ssb);
                var respB = lampResponse.GetResponse(targetSignalLevel, ssb);
                //Normalize reference exposure so the lamp intensity corresponds to that
                //at the target signal level
                var normE = ssb.ExposureTimes().Zip(respA.Zip(respB, (a, b) => a / (b * binning)), (feA, fnorm) => feA * fnorm).ToArray();
                ssbPreNorm = ssb.ApplyExposureTimes(normE);
            }
            else
            {
                //Normalize reference exposure so the average reference signal maps to the target signal
                var normE = ssb.ExposureTimes().Select(a => a / binning).ToArray();
                ssbPreNorm = ssb.ApplyExposureTimes(normE);
            }

            //Compute index into joined reference array for wavelengths in each target filter. Check for filter rules
            //present in reference store (usually ~10 nm intervals) but absent from target rules. The two sets
            //must be compatible (CompatibleWith above) so assume target subset of spectral bases, hence .First() and
            //not exception if .FirstOrDefault() == null.
            foreach (var spectralRule in spectralRules)
            {
                // Relies on the rules being compatible with the bases; First throws
                // InvalidOperationException if no basis spans a rule.
                var matchedBasis = ssbPreNorm.First(a => a.SpansRules(spectralRule));
                var matchedExposure = spectralIndex(spectralRule, matchedBasis).Select(a => matchedBasis.Exposure[a]).ToArray();
                ssbOut.Add(new SpectralSegmentBasis(spectralRule, matchedExposure));
            }
            return ssbOut.ToArray();
        }

        private static int[] spectralIndex(SpectralSegmentRules rule, SpectralSegmentBasis ssb)
        {
            // Enumerate rule wavelengths in same order as rule
            var rwl = rule.Wavelengths;
            var result = new int[rwl.Length];
            var j = 0;
            for (var i = 0; i < rwl.Length; i++)
            {
                while (ssb.Wavelengths[j] != rule.Wavelengths[i]) ++j;
                result[i] = j;
            }
            return result;
        }

        private static byte[,,] extractAndDupRegion<T>(SpectralSegmentBasis[] bases, byte[,,] fullArray, IEnumerable<T> rules, CameraSettings cameraSettings) where T : SpectralSegmentRules
        {
            var fullSize = fullArray.Size();
            var binning = cameraSettings == null ? 1 : cameraSettings.Binning;
            var region = cameraSettings == null ? new Rectangle(Point.Empty, fullSize) : cameraSettings.ROI;
            // The output is the ROI size divided by binning. With no camera settings the whole
            // image is used unbinned.
            var area = region.Size.DivideBy(binning);
            var numChan = rules.Wavelengths().Length;
            // The output channel count equals all rule wavelengths, in rule order, which the
            // nested loops below fill one plane at a time.
            var arrayResult = new byte[area.Height, area.Width, numChan];
            var channel = 0;
            foreach (var rule in rules)
            {
                var basis = bases.First(a => a.SpansRules(rule));
                // Adds the number of states in the bases before this one, so the basis-local index
                // becomes a plane index in the joined reference array.
                var stride = bases.StatesPreceding(basis);
                foreach (var statesIn in spectralIndex(rule, basis))
                {
                    extractAndDupPlane(arrayResult, channel, fullArray, statesIn + stride, region, binning);
                    channel++;
                }
            }
            return arrayResult;
        }

        private static void extractAndDupPlane(byte[,,] imageDest, int stateDest, byte[,,] imageSrc, int stateSrc, Rectangle region, int binning)
        {
            byte[,] bandRegion = null;
            General.ExtractPlane(ref bandRegion, imageSrc, stateSrc);
            // The region is cut before resampling, so the ROI is in unbinned source pixel
            // coordinates.
            Extent.ExtractRegion(ref bandRegion, bandRegion, region);
            // Averaging resample reduces each binning×binning block to a single pixel.
            if (binning != 1) Extent.ReSample(ref bandRegion, bandRegion, binning, RESAMPLETYPES.DownBin);
            General.InsertPlane(ref imageDest, bandRegion, stateDest);
        }

        #endregion Private Methods
    }
}
