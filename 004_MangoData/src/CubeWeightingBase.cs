/*
 * Forms the base for rules that turn spectral segments into a channel-weight matrix. It stores
 * instrument responsivity resampled onto the ColorimetryHelper wavelength set. Protected helpers
 * let derived classes chain the steps: resample a three-row table onto band wavelengths, divide by
 * responsivity, weight by an illuminant, and normalise each row by its white point. Serialization
 * writes version 1 with only the resampled responsivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cyvirel.ImageMath;
using FenteRia;

using Mango.Serialization;

namespace Mango.Data
{
    public abstract class CubeWeightingBase : ColorimetryHelper, ICubeWeightingRules, IMangoSerializable, IDeepCopyable<ICubeWeightingRules>
    {
        /// <summary>
        /// Responsivity sampled at each ColorimetryHelper wavelength; null until
        /// InstrumentResponsivity is set with data.
        /// </summary>
        double[] m_ResponseAtCieWavelengths;
        string m_name;



        /// <summary>
        /// Gets the weights.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="segments"></param>
        /// <param name="mode"></param>
        /// <param name="format"></param>
        /// <param name="isOD"></param>
        /// <returns></returns>
        public abstract double[,] GetWeights<T>(IEnumerable<T> segments, EImagingMode mode, EImageFormat format, bool isOD) where T : SpectralSegmentBasis;

        protected CubeWeightingBase(string name)
        {
            SetName(name);
        }

        #region ICubeWeightingRules Members

        /// <summary>
        /// The name of these rules for presenting to user
        /// </summary>
        public string Name
        {
            get { return m_name; }
        } private void SetName(string value)
        {
            m_name = value;
        }

        public Pair<double, double>[] InstrumentResponsivity
        {
            // Write-only; the raw pairs are resampled immediately and not kept, and null clears
            // the stored table.
            set { m_ResponseAtCieWavelengths = TabulateResponseAtCieWavelengths(value); }
        }

        internal double[] ResponsivityAtCieWavelengths
        {
            get { return m_ResponseAtCieWavelengths; }
        }

        #endregion

        #region IWtCubes Members

        /// <summary>
        /// Gets the Qfa Weights for a particular camera
        /// </summary>
        /// <returns></returns>
        public double[,] GetWeights(FieldVan van)
        {
            // Takes segments, mode, format and the OD flag from the van's cube info and defers to
            // the generic overload.
            ICubeInfo cubeInfo = van.GetCubeInfo();
            bool isOD = cubeInfo.OD;
            return GetWeights(cubeInfo.SpectralSegments, cubeInfo.ImagingMode, cubeInfo.ImageFormat, cubeInfo.OD);
        }

        /// <summary>
        /// Attempts to clone without knowledge of generic type.
        /// See http://stackoverflow.com/questions/2578060/how-to-clone-an-object-if-its-type-is-unknown-at-compile-time
        /// </summary>
        /// <returns></returns>
        public virtual ICubeWeightingRules DeepCopy() => (ICubeWeightingRules)Serializer.DeepCopyOf(this);

        #endregion ICubeWeightingRules Members

        /// <summary>
        /// Tabulates the response at cie wavelengths.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        protected double[] TabulateResponseAtCieWavelengths(Pair<double, double>[] response)
        {
            // Pairs are (wavelength, response) in ascending wavelength order, as the interpolator
            // requires; a non-null input must be non-empty.
            if (response == null)
                return null;

            double[] wl = response.Select(a => a.First).ToArray();
            double[] rp = response.Select(a => a.Second).ToArray();

            // Zero-response anchors at 0 and one below the first wavelength, and at one above the
            // maximum and 1e6, make CIE wavelengths outside the measured range read 0. Example:
            // data from 400 to 700 puts 380 at 0 and 399.5 at half the 400 response.
            double[] lowEnd = new double[2] { 0, wl[0] - 1 };
            double[] highEnd = new double[2] { wl.Max() + 1, 1e6 };

            double[] wavelengths = wl.AddPrefix(lowEnd).AddSuffix(highEnd);
            double[] responsiveness = rp.AddPrefix(new double[2] { 0, 0 }).AddSuffix(new double[2] { 0, 0 });

            double[] cieWl = ColorimetryHelper.WavelengthSet.Select(a => (double)a).ToArray();
            return InterpolateAscendingX.Linear(wavelengths, responsiveness, cieWl);
        }

        /// <summary>
        /// Calculates the qfa table.
        /// </summary>
        /// <param name="wls">The WLS.</param>
        /// <param name="qfaArray">The qfa array.</param>
        /// <returns></returns>
        protected double[,] CalculateQfaTable(int[] wls, double[,] qfaArray)
        {
            // Each of the first three qfaArray rows is a curve sampled at the CIE wavelengths; the
            // result is 3 by wls.Length.
            double[] cieWl = ColorimetryHelper.WavelengthSet;
            double[][] qfa = qfaArray.ToJagged();

            // The same two-point zero padding at both ends forces the curves to zero outside the
            // CIE range before resampling at wls.
            double[] lowEnd = new double[2] { 0, cieWl[0] - 1 };
            double[] highEnd = new double[2] { cieWl.Max() + 1, 1e6 };
            double[] cieWlReal = cieWl.AddPrefix(lowEnd).AddSuffix(highEnd);

            double[] zeroMask = new double[2];
            double[][] qfaSmooth = new double[3][];
            double[] wlReal = cieWlReal.Select(_ => (double)_).ToArray();
            double[] w = wls.Select(_ => (double)_).ToArray();
            for (int i = 0; i < 3; i++)
                qfaSmooth[i] = InterpolateAscendingX.Linear(wlReal, qfa[i].AddPrefix(zeroMask).AddSuffix(zeroMask), w);

            return qfaSmooth.ToRegular();
        }

        /// <summary>
        /// Adjusts for instrument response.
        /// </summary>
        /// <param name="qfaTable">The qfa table.</param>
        /// <param name="responsivity">The responsivity.</param>
        /// <returns></returns>
        protected double[,] AdjustForInstrumentResponse(double[,] qfaTable, double[] responsivity)
        {
            // Each column is divided by the responsivity at its wavelength, so responsivity length
            // must equal row length; a zero entry yields infinity.
            double[] instrumentResponseInverted = responsivity.Select(s => 1.0 / s).ToArray();
            double[][] qfaSmooth = qfaTable.ToJagged();
            for (int i = 0; i < qfaSmooth.Length; i++)
                Algebra.ElementProduct(ref qfaSmooth[i], qfaSmooth[i], instrumentResponseInverted);

            return qfaSmooth.ToRegular();
        }

        /// <summary>
        /// Interpolate the transmission/absorption signal at the specified wavelengths
        /// </summary>
        /// <param name="signal"></param>
        /// <param name="wavelengths"></param>
        /// <returns></returns>
        protected static double[] ResponseAtWavelengths(double[] signal, int[] wavelengths)
        {
            // Only one zero anchor is added per side, at wavelength 0 and 1e6, so the signal ramps
            // linearly down to 0. Example: a value of 0.8 at a first CIE wavelength of 360 gives
            // 0.4 at 180.
            double[] wavelength = new double[] { 0 };
            double[] cie = ColorimetryHelper.WavelengthSet;

            double[] infinity = new double[] { 1e6 };
            double[] cieWlReal = cie.AddPrefix(wavelength).AddSuffix(infinity);

            double[] cieWl = cieWlReal.Select(a => (double)a).ToArray();
            double[] signalWl = wavelengths.Select(a => (double)a).ToArray();

            return FenteRia.InterpolateAscendingX.Linear(cieWl, signal.AddPrefix(wavelength).AddSuffix(wavelength), signalWl);
        }

        /// <summary>
        /// Revises the qfa weights for dense wavelengths.
        /// </summary>
        /// <param name="qfaArray">The qfa array.</param>
        /// <param name="wls">The WLS.</param>
        protected void ReviseQfaWeightsForDenseWavelengths(double[,] qfaArray, int[] wls)
        {
        }

        /// <summary>
        /// Gets the RGB white point.
        /// </summary>
        /// <param name="qfaArray">The qfa array.</param>
        /// <returns></returns>
        protected double[] GetRgbWhitePoint(double[,] qfaArray)
        {
            // Each row's sum is its white point entry; the fixed three-element result allows at
            // most three rows.
            var qfa = qfaArray.ToJagged();
            double[] a = new double[3];
            for (int i = 0; i < qfa.GetLength(0); i++)
                a[i] = qfa[i].Sum();

            return a;
        }

        /// <summary>
        /// Adjusts the weights for RGB white point.
        /// </summary>
        /// <param name="uncorrected">The uncorrected.</param>
        /// <param name="wp">The wp.</param>
        /// <returns></returns>
        protected double[,] AdjustWeightsForRgbWhitePoint(double[,] uncorrected, double[] wp)
        {
            // Divides each row by its matching white point entry. Example: row [2,3,5] with entry
            // 10 becomes [0.2,0.3,0.5], summing to 1.
            int rslt = uncorrected.GetLength(0);
            int chnl = uncorrected.GetLength(1);
            double[,] corrected = new double[rslt, chnl];

            for (int i = 0; i < rslt; i++)
                for (int j = 0; j < chnl; j++)
                    corrected[i, j] = uncorrected[i, j] / wp[i];

            return corrected;
        }

        /// <summary>
        /// Adjusts the white point for illuminant.
        /// </summary>
        /// <param name="weights">The weights.</param>
        /// <param name="illuminant">The illuminant.</param>
        /// <returns></returns>
        protected double[,] AdjustWhitePointForIlluminant(double[,] weights, double[] illuminant)
        {
            // The white point is computed from the weights before illuminant scaling: each row's
            // dot product with the illuminant. Example: row [1,1] with illuminant [2,3] gives 5.
            double[] whitePoint = null;
            Algebra.MatrixVectorMultiply(ref whitePoint, weights, illuminant);

            double[][] qfaSmooth = weights.ToJagged();
            for (int i = 0; i < qfaSmooth.Length; i++)
            {
                var q = qfaSmooth[i];
                // Each row is multiplied elementwise by the illuminant, with the product written
                // through q before the white point division.
                Algebra.ElementProduct(ref q, q, illuminant);
            }

            weights = qfaSmooth.ToRegular();
            return AdjustWeightsForRgbWhitePoint(weights, whitePoint);
        }

        public virtual void Serialize(Mango.Serialization.Serializer ser)
        {
            // The version is written first because Deserialize reads it first to choose the
            // layout.
            ser.Serialize(1, "Serialization.Version");
            ser.Serialize(m_ResponseAtCieWavelengths, "m_ResponseAtCieWavelengths");
        }

        public virtual void Deserialize(Mango.Serialization.Serializer ser)
        {
            int serializationVersion = ser.Deserialize<int>("Serialization.Version");
            // Only version 1 is understood; any other number throws, so a layout change needs a
            // new branch here.
            if (serializationVersion == 1)
                m_ResponseAtCieWavelengths = ser.Deserialize<double[]>("m_ResponseAtCieWavelengths");
            else
                throw new ArgumentOutOfRangeException(string.Format("Unsupported serialization version {0}", serializationVersion));
        }
    }
}
