/*
 * Wraps a native image-math library so that managed pixel arrays and cubes can be unmixed, summed,
 * converted between signal and optical density, and compared spectrally. Public overloads check
 * their arguments and prepare `ref` output arrays through the `ValidateOutArray` helpers. They
 * then pin the managed arrays with `fixed` and pass raw pointers plus dimensions to `DllImport`
 * entry points in ImageMathNative. Within each overload set, C# overload resolution on the pointer
 * types picks the native entry point for each element type. The cube form of `SpectralDistance`
 * chains five steps: it normalizes the weights, takes a per-pixel dot product, takes a per-pixel
 * length, divides, and runs a native post-process over the result. The `IntPtr` methods for raw
 * camera buffers enforce size-divisibility rules before handing the buffers to native code.
 */
using System;
using Cyvirel.ImageMath.Interop;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing;
using FenteRia;
using Cyvirel.ImageMath.Impl;

namespace Cyvirel.ImageMath
{ 
    public static partial class PixelMath
    {
        /// <summary>
        /// Unmixes a byte cube without fit-error output by forwarding to the nine-argument overload
        /// with null for both fitError and scaledSpectra; this overload checks no arguments itself.
        /// </summary>
        public static bool UnmixToCoefficients(ref float[,,] coeffs, float[,] spectra, 
            byte[,,] cube, LinearScaleInfo<double>[] spectraToNormScale,
            LinearScaleInfo<double> cubeToNormScale, double[] weights, bool allowNegativeCoeffs)
        {
            return UnmixToCoefficients(ref coeffs, null, null, spectra, cube, spectraToNormScale, cubeToNormScale, weights, allowNegativeCoeffs);
        }
        /// <summary>
        /// Sizes fitError to the cube's width and height with one plane per cube layer, and
        /// scaledSpectra to the same size as spectra, before forwarding. For a 100×80 cube with 6
        /// layers, fitError is prepared as 100×80×6. Both are `ref`, so the caller ends up holding
        /// whichever arrays the helper leaves in place.
        /// </summary>
        public static bool UnmixWithFitError(ref float[,,] coeffs, ref float[,,] fitError, ref float[,] scaledSpectra, 
            float[,] spectra, byte[,,] cube, LinearScaleInfo<double>[] spectraToNormScale, LinearScaleInfo<double> cubeToNormScale, 
            double[] weights, bool allowNegativeCoeffs)
        {
            Impl.Util.ValidateOutArray(ref fitError, ArrayUtil.Size(cube), (int)cube.Layers());
            Impl.Util.ValidateOutArray(ref scaledSpectra, ArrayUtil.Size(spectra));

            return UnmixToCoefficients(ref coeffs, fitError, scaledSpectra, spectra, cube, spectraToNormScale, cubeToNormScale, weights, allowNegativeCoeffs);
        }

        /// <summary>
        /// Ushort-cube counterpart of the byte overload, forwarding with null fit-error and
        /// scaled-spectra arrays.
        /// </summary>
        public static bool UnmixToCoefficients(ref float[,,] coeffs, float[,] spectra,
            ushort[,,] cube, LinearScaleInfo<double>[] spectraToNormScale,
            LinearScaleInfo<double> cubeToNormScale, double[] weights, bool allowNegativeCoeffs)
        {
            return UnmixToCoefficients(ref coeffs, null, null, spectra, cube, spectraToNormScale, cubeToNormScale, weights, allowNegativeCoeffs);
        }
        /// <summary>
        /// Ushort-cube counterpart of the byte fit-error overload; output preparation is identical
        /// and only the cube type differs.
        /// </summary>
        public static bool UnmixWithFitError(ref float[,,] coeffs, ref float[,,] fitError, ref float[,] scaledSpectra,
            float[,] spectra, ushort[,,] cube, LinearScaleInfo<double>[] spectraToNormScale, LinearScaleInfo<double> cubeToNormScale,
            double[] weights, bool allowNegativeCoeffs)
        {
            Impl.Util.ValidateOutArray(ref fitError, ArrayUtil.Size(cube), (int)cube.Layers());
            Impl.Util.ValidateOutArray(ref scaledSpectra, ArrayUtil.Size(spectra));

            return UnmixToCoefficients(ref coeffs, fitError, scaledSpectra, spectra, cube, spectraToNormScale, cubeToNormScale, weights, allowNegativeCoeffs);
        }

        /// <summary>
        /// Float-cube counterpart, forwarding with null fit-error and scaled-spectra arrays.
        /// </summary>
        public static bool UnmixToCoefficients(ref float[,,] coeffs, float[,] spectra,
            float[,,] cube, LinearScaleInfo<double>[] spectraToNormScale,
            LinearScaleInfo<double> cubeToNormScale, double[] weights, bool allowNegativeCoeffs)
        {
            return UnmixToCoefficients(ref coeffs, null, null, spectra, cube, spectraToNormScale, cubeToNormScale, weights, allowNegativeCoeffs);
        }
        /// <summary>
        /// Float-cube counterpart of the fit-error overload, preparing fitError and scaledSpectra
        /// the same way before forwarding.
        /// </summary>
        public static bool UnmixWithFitError(ref float[,,] coeffs, ref float[,,] fitError, ref float[,] scaledSpectra,
            float[,] spectra, float[,,] cube, LinearScaleInfo<double>[] spectraToNormScale, LinearScaleInfo<double> cubeToNormScale,
            double[] weights, bool allowNegativeCoeffs)
        {
            Impl.Util.ValidateOutArray(ref fitError, ArrayUtil.Size(cube), (int)cube.Layers());
            Impl.Util.ValidateOutArray(ref scaledSpectra, ArrayUtil.Size(spectra));

            return UnmixToCoefficients(ref coeffs, fitError, scaledSpectra, spectra, cube, spectraToNormScale, cubeToNormScale, weights, allowNegativeCoeffs);
        }

        /// <summary>
        /// Checks that the spectra, the scale infos, the cube and the weights agree on dimensions,
        /// and throws on the first mismatch. It returns nothing and alters nothing.
        /// </summary>
        private static void ValidateSpectraToNormScale(float[,] spectra, Array cube, LinearScaleInfo<double>[] spectraToNormScale,
            LinearScaleInfo<double> cubeToNormScale, double[] weights)
        {
            if (null == cube)
                throw new ArgumentNullException("cube");
            // The rank check comes before any GetLength(2) call, so a 2-D array fails here with a
            // clear message instead of with an index exception.
            if (cube.Rank != 3)
                throw new ArgumentException("Cube must be a three dimensional array.");

            // The cube's last dimension is taken as the channel count P. Each spectrum must
            // therefore have one value per cube layer.
            int P = cube.GetLength(2);
            int numSpectra = spectra.GetLength(0);
            int numScales = spectra.GetLength(1);

            // Example: a 512×512×8 cube with 3 spectra needs spectra shaped 3×8, 3 entries in
            // spectraToNormScale, and 8 weights.
            if (numScales != P)
                throw new ArgumentException("Dimension mismatch between spectra and cube.");
            if (spectraToNormScale.Length != numSpectra)
                throw new ArgumentException("Dimension mismatch between spectra and scales.");
            // Only the first entry's ScaleFactors is measured against P; the other entries are not
            // checked here.
            if (spectraToNormScale[0].ScaleFactors.GetLength(0) != P)
                throw new ArgumentException("Dimension mismatch between scales and cube.");
            if (cubeToNormScale.ScaleFactors.Length != P)
                throw new ArgumentException("cubeToNormScale");
            if (weights.Length != P)
                throw new ArgumentException("weights");
        }

        /// <summary>
        /// Checks that both scale infos are present and have one scale factor per cube layer. It
        /// then has Impl.Util.ValidateOutArray prepare result with the cube's width, height and
        /// layer count.
        /// </summary>
        private static void ValidateOutArray<T>(ref T[,,] result, T[,,] cube, ILinearScaleInfo<double> spectraToNormScale,
            ILinearScaleInfo<double> cubeToNormScale)
        {
            // The width and height come from ArrayUtil and the layer count from the Layers
            // extension, so result is prepared to the same geometry as the cube.
            var size = new Size(ArrayUtil.Width(cube), ArrayUtil.Height(cube));
            int p = (int)cube.Layers();
            if (null == spectraToNormScale)
                throw new ArgumentNullException("spectraToNormScale");
            if (null == cubeToNormScale)
                throw new ArgumentNullException("cubeToNormScale");
            if (spectraToNormScale.ScaleFactors.Length != p)
                throw new ArgumentNullException("spectraToNormScale");
            if (cubeToNormScale.ScaleFactors.Length != p)
                throw new ArgumentNullException("cubeToNormScale");
            Impl.Util.ValidateOutArray(ref result, size, (int)cube.Layers());
        }


        // NativeAPI Wrappers
        #region NativeAPI


        #region Imports

        [DllImport("ImageMathNative", EntryPoint = "UnmixPlanesBB", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void UnmixPlanes(
            byte* output, // output
            byte** image, // input
            uint M, uint N, double* sigVects);

        /// <summary>
        /// The two UnmixPlanes imports share a managed name. The compiler picks UnmixPlanesBB or
        /// UnmixPlanesWW from whether byte or ushort pointers are passed.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "UnmixPlanesWW", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void UnmixPlanes(
            ushort* output,
            ushort** image, uint M, uint N, 
            double* sigVects);

        /// <summary>
        /// The `bool` return and the allowNegativeCoeffs parameter use default P/Invoke
        /// marshalling, which treats `bool` as a 4-byte Win32 BOOL. meanError is a pointer the
        /// native side can write a result through.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "UnmixWithFitErrorF", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe bool UnmixWithFitError(
            float* output,
            float* fitError,
            float* scaledSpectra,
            float* spectra,
            float* image,
            uint numSigVects, SizePI dims, uint numLayers, double* scales, double* sigVects, double* weights, double* targets,
            double error, bool allowNegativeCoeffs, double* meanError);

        /// <summary>
        /// Same signature as the float fit-error import except for a ushort image pointer; the
        /// float coefficient, fit-error and spectra buffers are shared by all three variants.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "UnmixWithFitErrorW", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe bool UnmixWithFitError(
            float* output,
            float* fitError,
            float* scaledSpectra,
            float* spectra,
            ushort* image,
            uint numSigVects, SizePI dims, uint numLayers,
            double* scales, double* sigVects, double* weights, double* targets,
            double error, bool allowNegativeCoeffs, double* meanError);

        /// <summary>
        /// Byte-image variant of the fit-error unmixing import; only the image pointer type
        /// differs.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "UnmixWithFitErrorB", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe bool UnmixWithFitError(
            float* output,
            float* fitError,
            float* scaledSpectra,
            float* spectra,
            byte* image,
            uint numSigVects, SizePI dims, uint numLayers,
            double* scales, double* sigVects, double* weights, double* targets,
            double error, bool allowNegativeCoeffs, double* meanError);

        /// <summary>
        /// Takes an array of plane pointers rather than one contiguous block, so each plane can
        /// live in a separate buffer. anchorIndex selects one of numPlanes.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "UnmixMotifInPlaceW", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void UnmixMotifInPlace(
            byte** planes,
            int numPlanes, int numPixPerPlane, double fullScaleInt,
            double* similarities, int anchorIndex);

        /// <summary>
        /// BaselineSubtract reads imIn and writes imOut, with a float mask of the same SizePI
        /// dimensions. stretchMinMax and minMaxOut are pointer arguments for range values in and
        /// out.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "BaselineSubtractB", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void BaselineSubtract(
            byte* imIn, byte* imOut, float* mask, 
            SizePI dims,
            uint filterWidth,
            double stretchThreshold,
            double* stretchMinMax,
            double finalOffset,
            double* minMaxOut
        );

        /// <summary>
        /// Ushort-image variant of BaselineSubtract with the same float mask and range arguments.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "BaselineSubtractW", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void BaselineSubtract(
            ushort* imIn, ushort* imOut, float* mask, 
            SizePI dims,
            uint filterWidth,
            double stretchThreshold,
            double* stretchMinMax,
            double finalOffset,
            double* minMaxOut
        );

        /// <summary>
        /// Float-image variant of BaselineSubtract.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "BaselineSubtractF", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void BaselineSubtract(
            float* imIn, float* imOut, float* mask, 
            SizePI dims,
            uint filterWidth,
            double stretchThreshold,
            double* stretchMinMax,
            double finalOffset,
            double* minMaxOut
        );

        /// <summary>
        /// The cube form passes numLayers and numWeights separately, and offset is applied together
        /// with the weights for each pixel. The float result is one plane of SizePI dimensions.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "SpectralDotProductCubeBF", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SpectralDotProduct(
            float* result,
            byte* bCube,
            SizePI dims,
            uint numLayers,
            uint numWeights,
            double offset,
            double* weights
        );

        /// <summary>
        /// Unlike most imports here, SignalSubtract takes width and height as separate uints rather
        /// than a SizePI. It writes to three outputs: signalResult, residual and specResult.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "SignalSubtractF", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SignalSubtract(
            float* signalResult,
            float* residual,
            double* specResult,
            float* aCube,
            uint width,
            uint height,
            double* aWeights,
            double aOffset,
            double* bWeights,
            double bOffset,
            uint numWeights
        );

        /// <summary>
        /// Ushort-cube variant of the cube dot product, writing the same float result plane.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "SpectralDotProductCubeWF", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SpectralDotProduct(
            float* result,
            ushort* bCube,
            SizePI dims,
            uint numLayers,
            uint numWeights,
            double offset,
            double* weights
        );

        /// <summary>
        /// The single-image dot product has no numLayers argument; numWeights alone describes the
        /// per-pixel vector length.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "SpectralDotProductBF", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SpectralDotProduct(
            float* result,
            byte* bIm,
            SizePI dims,
            uint numWeights,
            double offset,
            double* weights
        );

        /// <summary>
        /// Ushort-image variant of the single-image dot product.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "SpectralDotProductWF", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SpectralDotProduct(
            float* result,
            ushort* bIm,
            SizePI dims,
            uint numWeights,
            double offset,
            double* weights
        );

        /// <summary>
        /// Float-image variant of the single-image dot product.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "SpectralDotProductFF", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SpectralDotProduct(
            float* result,
            float* bIm,
            SizePI dims,
            uint numWeights,
            double offset,
            double* weights
        );

        /// <summary>
        /// The three SummedPlanes imports differ in the pointer types of sum and cube, so the
        /// managed overload resolves by the accumulator and input element types.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "SumPlanesWW", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SummedPlanes(
            ushort* sum,
            ushort* cube,
            SizePI dims, uint numPlanes
            );

        /// <summary>
        /// Sums byte planes into a ushort accumulator.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "SumPlanesBW", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SummedPlanes(
            ushort* sum,
            byte* cube,
            SizePI dims, uint numPlanes
            );

        /// <summary>
        /// Sums ushort planes into a uint accumulator, a wider type than the ushort-to-ushort
        /// variant.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "SumPlanesWU", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SummedPlanes(
            uint* sum,
            ushort* cube,
            SizePI dims, uint numPlanes
            );

        /// <summary>
        /// Blue and green input planes are passed with three ushort LUTs, a double matrix and an
        /// optional alpha image. fullOpacity gives the alpha value that is to count as fully
        /// opaque.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "ApplyColorCorrectionWithGammaWB", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void ApplyColorCorrectionWithGamma(
            byte* result, 
            byte* imBlue,
            byte* imGreen,
            uint srcLength,
            SizePI srcDims,
            ushort* blueLut,
            ushort* greenLut,
            ushort* redLut,
            uint numLutEntries,
            ushort maxValueOfInputData,
            double* matrix,
            byte* alphaIm, uint fullOpacity
            );

        /// <summary>
        /// Applies one byte LUT to a byte image of SizePI dimensions, from input to output.
        /// </summary>
        [DllImport ("ImageMathNative", EntryPoint = "ApplyLutBB", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void ApplyLut(
            byte* input,
            byte* output,
            SizePI dims,
            byte* lut
        );

        /// <summary>
        /// Ushort image and LUT variant of ApplyLut.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "ApplyLutWW", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void ApplyLut(
            ushort* input,
            ushort* output,
            SizePI dims,
            ushort* lut
        );


        /// <summary>
        /// The cube LUT import adds a layer count, maxIn, a uniformity value and a mask flag to the
        /// plain LUT arguments.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "ApplyLutCubeBB", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void ApplyLut(
            byte* input,
            byte* output,
            SizePI dims,
            uint layers,
            byte* lut,
            byte maxIn, uint uniformity,
            bool mask
        );

        /// <summary>
        /// Maps float input to ushort output through a float LUT of explicit length. defaultOut
        /// supplies the value used where the LUT does not apply.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "ApplyLutCubeWF", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void ApplyLut(
            float* input,
            ushort* output,
            SizePI dims,
            uint layers,
            float* lut, uint lutLength,
            ushort defaultOut, uint uniformity,
            bool mask
        );

        /// <summary>
        /// Applies separate blue, green and red byte LUTs in one call.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "ApplyBgrLutsBB", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void ApplyLut(
            byte* input,
            byte* output,
            SizePI dims,
            byte* blueLut,
            byte* greenLut,
            byte* redLut
        );

        /// <summary>
        /// SignalFromOdCube writes an integer signal cube from an optical-density cube, scaled by
        /// signalFullScale and unitOD; the byte form reads float OD values.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "SignalFromOdB", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SignalFromOdCube(
            byte* signalCube,
            float* odCube,
            SizePI dims, uint layers,
            byte signalFullScale, float unitOD
            );

        /// <summary>
        /// Byte-signal variant that reads OD stored as short.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "SignalFromOdBS", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SignalFromOdCube(
            byte* signalCube,
            short* odCube,
            SizePI dims, uint layers,
            byte signalFullScale, float unitOD
            );

        /// <summary>
        /// Ushort-signal variant that reads float OD and uses a ushort full scale.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "SignalFromOdW", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SignalFromOdCube(
            ushort* signalCube,
            float* odCube,
            SizePI dims, uint layers,
            ushort signalFullScale, float unitOD
            );

        /// <summary>
        /// ConvertToOptDensity goes the other way, from a source cube to a float OD cube. rOrigin
        /// points to per-layer reference values of the source type, and fullScale is a double.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "ConvertToOdSpBF", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void ConvertToOptDensity(
            float* odCube,
            byte* srcCube,
            SizePI dims, uint layers,
            byte* rOrigin,
            double fullScale);

        /// <summary>
        /// Ushort-source variant of the OD conversion.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "ConvertToOdSpWF", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void ConvertToOptDensity(
            float* odCube,
            ushort* srcCube,
            SizePI dims, uint layers,
            ushort* rOrigin,
            double fullScale);

        /// <summary>
        /// Float-source variant, whose reference values are also float.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "ConvertToOdSpFF", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void ConvertToOptDensity(
            float* odCube,
            float* srcCube,
            SizePI dims, uint layers,
            float* rOrigin,
            double fullScale);

        /// <summary>
        /// Image form of the OD conversion for byte sources, with the same argument layout as the
        /// cube form.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "ConvertToOdImBF", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void ConvertImageToOptDensity(
            float* odIm,
            byte* srcIm,
            SizePI dims, uint layers,
            byte* rOrigin,
            double fullScale);

        /// <summary>
        /// CartesianLength takes the layer count as int, whereas most imports use uint. offset and
        /// weights are passed alongside the cube.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "CartesianLengthF", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void CartesianLength(
            float* lengths,
            float* cube,
            SizePI dims, int layers,
            double offset, double* weights);

        /// <summary>
        /// Byte-cube variant of CartesianLength.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "CartesianLengthB", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void CartesianLength(
            float* lengths,
            byte* cube,
            SizePI dims, int layers,
            double offset, double* weights);

        /// <summary>
        /// Ushort-cube variant of CartesianLength.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "CartesianLengthW", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void CartesianLength(
            float* lengths,
            ushort* cube,
            SizePI dims, int layers,
            double offset, double* weights);

        /// <summary>
        /// Receives a matrix and its transpose with their shared sizes, and fills an m×m result
        /// buffer.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "SpectralDistanceD", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SpectralDistance(
            double* spectra, // mxp matrix 
            double* transp,  // pxm matrix (transpose of spectra)
            uint m, uint p,  // common size
            double* result // mxm matrix (result of multiplying spectra by transp)
        );

        /// <summary>
        /// Post-processes total float values through the given pointer; the managed callers pass
        /// the full result buffer.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "SpectralDistancePostProcessF", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SpectralDistancePostProcess(
            float* dist,
            uint total
        );

        /// <summary>
        /// Double variant of the distance post-process.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "SpectralDistancePostProcessD", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SpectralDistancePostProcess(
            double* dist,
            uint total
        );

        /// <summary>
        /// inputIsPacked12Bit is an int flag (1 or 0), not a bool, so no BOOL marshalling is
        /// involved.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "TakeMSByteRotateAndPackW", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void TakeMSByteRotateAndPack(
            byte* toPtr,
            ushort* fromPtr, SizePI dims, int inputIsPacked12Bit);

        /// <summary>
        /// shiftCount and the packed flag travel together; the managed wrapper rejects any shift
        /// with packed input before calling.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "ByteSwapShiftAndRotateW", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void ByteSwapShiftAndRotate(
            ushort* toPtr,
            ushort* fromPtr, SizePI dims, uint shiftCount, int inputIsPacked12Bit);

        /// <summary>
        /// Takes split-image dimensions, gain and offset settings, two full-scale values and the
        /// packed flag, and writes into a separate output buffer.
        /// </summary>
        [DllImport("ImageMathNative", EntryPoint = "MergeSplitGainImageW", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void MergeSplitGainImage(
            ushort* toPtr,
            ushort* fromPtr, SizePI splitImDims, uint shift, double gain,
            ushort offsetLowGain, ushort offsetHighGain, ushort fullScaleResult, ushort fullScaleRaw,
            int inputIsPacked12Bit);



        #endregion // Imports

        // Variable convenience overload:
        public static void SpectralDistance(ref double[,] dist, double[][] spectra)
        {
            // Builds an M×M matrix whose entry [i, j] is the dot product of spectra i and j,
            // computed in managed code and then handed to the native post-process.
            InteropUtils.ValidateNotNull<double>(spectra, "spectra", "SpectralDistance");

            // P comes from the first spectrum only when ArrayGuard.HasFirstRow allows it and is 0
            // otherwise. Every row is then checked against that P.
            int M = spectra.Length, i, j, P = (ArrayGuard.HasFirstRow(spectra) ? spectra[0].Length : 0);
            // The jagged input is copied into a rectangular array because the Algebra helpers and
            // the `fixed` pointer need contiguous 2-D storage.
            double[,] spec = new double[M, P];
            for(i = 0; i < M; ++i)
            {
                // A row shorter or longer than the first one is rejected before any copying into
                // spec, so partial matrices are never multiplied.
                if(spectra[i].Length != P)
                    throw new ArgumentException("All spectra must be the same length.");
                for(j = 0; j < P; ++j)
                    spec[i, j] = spectra[i][j];
            }
            double[,] trans = null;
            // trans starts null, so Algebra.Transpose supplies the P×M array.
            Algebra.Transpose(ref trans, spec);
            Impl.Util.ValidateOutArray(ref dist, new Size(M, M));
            // Multiplying M×P by P×M gives M×M. For example, spectra [1, 0] and [0, 2] produce
            // [[1, 0], [0, 4]]: the diagonal holds squared lengths and the off-diagonal entries
            // hold cross products.
            Algebra.MatrixMultiply(ref dist, spec, trans);
            int total = M * M;
            unsafe
            {
                fixed(double* distPtr = &dist[0, 0])
                {
                    // total is M·M, so the native call visits every entry of dist. Pinning
                    // &dist[0, 0] exposes the whole rectangular array in row-major order.
                    SpectralDistancePostProcess(distPtr, (uint)total);
                }
            }
        }

        // Variable convenience overload:
        public static void SpectralDistance(ref float[,] dist, float[][] spectra)
        {
            // Float counterpart of the jagged SpectralDistance, with identical steps and float
            // precision throughout.
            InteropUtils.ValidateNotNull<float>(spectra, "spectra", "SpectralDistance");

            int M = spectra.Length, i, j, P = (ArrayGuard.HasFirstRow(spectra) ? spectra[0].Length : 0);
            float[,] spec = new float[M, P];
            for (i = 0; i < M; ++i)
            {
                if (spectra[i].Length != P)
                    throw new ArgumentException("All spectra must be the same length.");
                for (j = 0; j < P; ++j)
                    spec[i, j] = spectra[i][j];
            }
            float[,] trans = null;
            Algebra.Transpose(ref trans, spec);
            Impl.Util.ValidateOutArray(ref dist, new Size(M, M));
            Algebra.MatrixMultiply(ref dist, spec, trans);
            int total = M * M;
            unsafe
            {
                fixed (float* distPtr = &dist[0, 0])
                {
                    SpectralDistancePostProcess(distPtr, (uint)total);
                }
            }
        }

        /// <summary>
        /// sum is prepared to the cube's width and height, one value per pixel position. The native
        /// call accumulates across the layers supplied by cube.Layers().
        /// </summary>
        public static unsafe void SummedPlanes(ref ushort[,] sum, ushort[,,] cube)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "SummedPlanes");
            Impl.Util.ValidateOutArray(ref sum, new Size(ArrayUtil.Width(cube), ArrayUtil.Height(cube)));
            // One `fixed` statement can pin both arrays here because both pointers are ushort*. A
            // pinned multidimensional array is contiguous with its last index varying fastest.
            fixed(ushort* sumPtr = &sum[0, 0], cubePtr = &cube[0, 0, 0])
                SummedPlanes(sumPtr, cubePtr, cube.Size(), cube.Layers());
        }
        public static unsafe void SummedPlanes(ref uint[,] sum, ushort[,,] cube)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "SummedPlanes");
            Impl.Util.ValidateOutArray(ref sum, new Size(ArrayUtil.Width(cube), ArrayUtil.Height(cube)));
            // Two `fixed` statements are needed because one statement can declare only one pointer
            // type. uint sums give more headroom than ushort when many ushort planes are added.
            fixed (uint* sumPtr = &sum[0, 0])
            fixed (ushort* cubePtr = &cube[0, 0, 0])
                SummedPlanes(sumPtr, cubePtr, cube.Size(), cube.Layers());
        }
        public static unsafe void SummedPlanes(ref ushort[,] sum, byte[,,] cube)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "SummedPlanes");
            Impl.Util.ValidateOutArray(ref sum, new Size(ArrayUtil.Width(cube), ArrayUtil.Height(cube)));
            // Byte input with a ushort accumulator: a ushort pixel sum stays in range for up to
            // 257 planes of byte values at 255 (257 × 255 = 65535).
            fixed (ushort* sumPtr = &sum[0, 0])
            fixed (byte* cubePtr = &cube[0, 0, 0])
                SummedPlanes(sumPtr, cubePtr, cube.Size(), cube.Layers());
        }

        public static unsafe void SignalFromOd(ref byte[,,] signalIm, float[,,] odIm, byte fsSignal, float unitOD)
        {
            InteropUtils.ValidateNotNull(odIm, "odIm", "SignalFromOd");
            // The output is prepared from odIm, so it takes the OD cube's geometry; the `false`
            // argument is passed through unchanged to the helper.
            Impl.Util.ValidateOutArray(ref signalIm, odIm, false);
            fixed(byte* signalPtr = &signalIm[0, 0, 0])
            fixed(float* odPtr = &odIm[0, 0, 0])
                SignalFromOdCube(signalPtr, odPtr, odIm.Size(), odIm.Layers(), fsSignal, unitOD);
        }

        /// <summary>
        /// Identical to the float form except that the OD values arrive as short, which resolves to
        /// the SignalFromOdBS import.
        /// </summary>
        public static unsafe void SignalFromOd(ref byte[,,] signalIm, short[,,] odIm, byte fsSignal, float unitOD)
        {
            InteropUtils.ValidateNotNull(odIm, "odIm", "SignalFromOd");
            Impl.Util.ValidateOutArray(ref signalIm, odIm, false);
            fixed(byte* signalPtr = &signalIm[0, 0, 0])
            fixed(short* odPtr = &odIm[0, 0, 0])
                SignalFromOdCube(signalPtr, odPtr, odIm.Size(), odIm.Layers(), fsSignal, unitOD);
        }

        /// <summary>
        /// 2-D form: it pins &amp;[0, 0] instead of &amp;[0, 0, 0] and still passes odIm.Layers()
        /// to the cube import.
        /// </summary>
        public static unsafe void SignalFromOd(ref byte[,] signalIm, float[,] odIm, byte fsSignal, float unitOD)
        {
            InteropUtils.ValidateNotNull(odIm, "odIm", "SignalFromOd");
            Impl.Util.ValidateOutArray(ref signalIm, odIm, false);
            fixed (byte* signalPtr = &signalIm[0, 0])
            fixed (float* odPtr = &odIm[0, 0])
                SignalFromOdCube(signalPtr, odPtr, odIm.Size(), odIm.Layers(), fsSignal, unitOD);
        }

        /// <summary>
        /// 2-D form with short OD input.
        /// </summary>
        public static unsafe void SignalFromOd(ref byte[,] signalIm, short[,] odIm, byte fsSignal, float unitOD)
        {
            InteropUtils.ValidateNotNull(odIm, "odIm", "SignalFromOd");
            Impl.Util.ValidateOutArray(ref signalIm, odIm, false);
            fixed (byte* signalPtr = &signalIm[0, 0])
            fixed (short* odPtr = &odIm[0, 0])
                SignalFromOdCube(signalPtr, odPtr, odIm.Size(), odIm.Layers(), fsSignal, unitOD);
        }


        /// <summary>
        /// Ushort output variant; fsSignal is a ushort full scale, so the float-to-ushort import is
        /// selected.
        /// </summary>
        public static unsafe void SignalFromOd(ref ushort[,,] signalIm, float[,,] odIm, ushort fsSignal, float unitOD)
        {
            InteropUtils.ValidateNotNull(odIm, "odIm", "SignalFromOd");
            Impl.Util.ValidateOutArray(ref signalIm, odIm, false);
            fixed (ushort* signalPtr = &signalIm[0, 0, 0])
            fixed (float* odPtr = &odIm[0, 0, 0])
                SignalFromOdCube(signalPtr, odPtr, odIm.Size(), odIm.Layers(), fsSignal, unitOD);
        }

        /// <summary>
        /// Requires exactly one vector element per cube layer; the cube is null-checked first so
        /// Layers() is never called on null.
        /// </summary>
        private static void ValidateVectorLength<T>(T[,,] cube, T[] vector)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "ValidateVectorLength");
            InteropUtils.ValidateVectorLength(vector, (int)cube.Layers(), "vector", "ValidateVectorLength");
        }

        /// <summary>
        /// Per pixel, divides the dot product of the pixel's layer values with the unit-length
        /// weights by the pixel's CartesianLength, then runs the native post-process over every
        /// pixel.
        /// </summary>
        public static unsafe void SpectralDistance(ref float[,] distance, byte[,,] cube, double[] weights)
        {
            InteropUtils.ValidateNotNull<double>(weights, "weights", "SpectralDistance");
            InteropUtils.ValidateNotNull(cube, "cube", "SpectralDistance");
            // weights.Length must equal the cube's layer count, so the dot product and the cube
            // agree on vector length.
            InteropUtils.ValidateLayers(cube, weights.Length, "cube", "SpectralDistance");

            // Normalizing first makes the result independent of the overall weight scale: weights
            // [3, 4] and [6, 8] give the same distance image.
            double[] normWeights = Normalize(weights);
            SpectralDotProduct(ref distance, cube, 0.0, normWeights);
            float[,] mags = null;
            // A null weights pointer is passed to CartesianLength, so the length is taken without
            // the normalized weights.
            CartesianLength(ref mags, cube, 0.0, null);
            // distance is both the output and the numerator; the constants 0.0f and 1.0f are
            // passed through to Combine.Divide as given.
            Combine.Divide(ref distance, distance, mags, 0.0f, 1.0f);
            // total equals the number of pixels, width × height, matching the single-plane
            // distance array.
            int total = ArrayUtil.Width(cube) * ArrayUtil.Height(cube);
            fixed (float* distPtr = &distance[0, 0])
                SpectralDistancePostProcess(distPtr, (uint)total);
        }

        /// <summary>
        /// Float-cube counterpart of the byte-cube SpectralDistance, with identical steps.
        /// </summary>
        public static unsafe void SpectralDistance(ref float[,] distance, float[,,] cube, double[] weights)
        {
            InteropUtils.ValidateNotNull<double>(weights, "weights", "SpectralDistance");
            InteropUtils.ValidateNotNull(cube, "cube", "SpectralDistance");
            InteropUtils.ValidateLayers(cube, weights.Length, "cube", "SpectralDistance");

            double[] normWeights = Normalize(weights);
            SpectralDotProduct(ref distance, cube, 0.0, normWeights);
            float[,] mags = null;
            CartesianLength(ref mags, cube, 0.0, null);
            Combine.Divide(ref distance, distance, mags, 0.0f, 1.0f);
            int total = ArrayUtil.Width(cube) * ArrayUtil.Height(cube);
            fixed (float* distPtr = &distance[0, 0])
                SpectralDistancePostProcess(distPtr, (uint)total);
        }

        /// <summary>
        /// Ushort-cube counterpart of the byte-cube SpectralDistance.
        /// </summary>
        public static unsafe void SpectralDistance(ref float[,] distance, ushort[,,] cube, double[] weights)
        {
            InteropUtils.ValidateNotNull<double>(weights, "weights", "SpectralDistance");
            InteropUtils.ValidateNotNull(cube, "cube", "SpectralDistance");
            InteropUtils.ValidateLayers(cube, weights.Length, "cube", "SpectralDistance");

            double[] normWeights = Normalize(weights);
            SpectralDotProduct(ref distance, cube, 0.0, normWeights);
            float[,] mags = null;
            CartesianLength(ref mags, cube, 0.0, null);
            Combine.Divide(ref distance, distance, mags, 0.0f, 1.0f);
            int total = ArrayUtil.Width(cube) * ArrayUtil.Height(cube);
            fixed (float* distPtr = &distance[0, 0])
                SpectralDistancePostProcess(distPtr, (uint)total);
        }

        /// <summary>
        /// Returns a new array holding the weights scaled to unit Euclidean length; the input array
        /// is not modified.
        /// </summary>
        private static double[] Normalize(double[] weights)
        {
            // mag is the sum of squares. For [3, 4] it is 25, becoming 5 after the square root, so
            // the result is [0.6, 0.8].
            double mag = weights.Sum(weight => Math.Pow(weight, 2));
            // An all-zero or empty weight array gives mag 0, and a NaN sum fails the comparison;
            // in both cases the divisor becomes 1 and the values are copied unchanged.
            if (mag > 0.0)
            {
                mag = Math.Sqrt(mag);
            }
            else
                mag = 1.0;

            return weights.Select(weight => weight / mag).ToArray();
        }

        /// <summary>
        /// Works on raw buffers the caller owns. It cannot check buffer lengths, only pointer
        /// presence, distinctness, and that the pixel count divides evenly.
        /// </summary>
        public static unsafe void TakeMSByteRotateAndPack(IntPtr toPtr, IntPtr fromPtr, Size imSize, PixelFormat inputFormat)
        {
            if(IntPtr.Zero == toPtr || IntPtr.Zero == fromPtr)
                throw new ArgumentNullException("IntPtr");
            if(toPtr == fromPtr)
                throw new InvalidOperationException("Input and Output pointers cannot be the same.");
            // Example: 640×480 has area 307200, divisible by 8 and by 16, so it passes both
            // checks; 100×3 has area 300, which leaves remainder 4 and throws.
            if(DrawingUtil.Area(imSize) % 8 != 0)
                throw new ArgumentException("Image area must be multiple of 8.");
            if (inputFormat == PixelFormat.Packed12Bit && DrawingUtil.Area(imSize) % 16 != 0)
                throw new ArgumentException("Image area must be multiple of 16 for 12 bit packed format.");

            // The enum becomes an int flag, so `PixelFormat.Native`, which equals Packed12Bit,
            // also sends 1.
            TakeMSByteRotateAndPack((byte*)toPtr.ToPointer(), (ushort*)fromPtr.ToPointer(), imSize.ToSizePI(), inputFormat == PixelFormat.Packed12Bit ? 1 : 0);
        }

        /// <summary>
        /// Applies the same buffer checks as TakeMSByteRotateAndPack, plus limits on the shift
        /// amount.
        /// </summary>
        public static unsafe void ByteSwapShiftAndRotate(IntPtr toPtr, IntPtr fromPtr, Size imSize, uint shiftBy, PixelFormat inputFormat)
        {
            if (IntPtr.Zero == toPtr || IntPtr.Zero == fromPtr)
                throw new ArgumentNullException("IntPtr");
            if (toPtr == fromPtr)
                throw new InvalidOperationException("Input and Output pointers cannot be the same.");
            if (DrawingUtil.Area(imSize) % 8 != 0)
                throw new ArgumentException("Image area must be multiple of 8.");
            if (inputFormat == PixelFormat.Packed12Bit && DrawingUtil.Area(imSize) % 16 != 0)
                throw new ArgumentException("Image area must be multiple of 16 for 12 bit packed format.");
            // Packed 12-bit input must use a shift of 0, so the only shift accepted for packed
            // data is none.
            if (inputFormat == PixelFormat.Packed12Bit && shiftBy != 0)
                throw new ArgumentException("Cannot shift 12 bit packed output");
            // shiftBy must be in 0..15, the bit positions of a 16-bit word.
            if (shiftBy > 15)
                throw new ArgumentException("Shift greater than 16");


            ByteSwapShiftAndRotate((ushort*)toPtr.ToPointer(), (ushort*)fromPtr.ToPointer(), imSize.ToSizePI(), shiftBy, inputFormat == PixelFormat.Packed12Bit ? 1 : 0);
        }

        /// <summary>
        /// All geometry rules are checked on the split-image size before the native merge runs.
        /// </summary>
        public static unsafe void MergeSplitGainImage(IntPtr toPtr, IntPtr fromPtr,
            Size splitImSize, uint shiftBy, double gain,
            ushort offsetLowGain, ushort offsetHighGain, ushort fullScaleResult, ushort fullScaleRaw, PixelFormat inputFormat)
        {
            if (IntPtr.Zero == toPtr || IntPtr.Zero == fromPtr)
                throw new ArgumentNullException("IntPtr");
            if (toPtr == fromPtr)
                throw new InvalidOperationException("Input and Output pointers cannot be the same.");
            // Example: 64×48 has area 3072 = 192 × 16, an even width and a height divisible by 4,
            // so it passes; with packed input the width also needs 64 % 8 = 0, which holds.
            if (DrawingUtil.Area(splitImSize) % 16 != 0)
                throw new ArgumentException("Image area must be multiple of 16.");
            if (splitImSize.Width % 2 != 0)
                throw new ArgumentException("Width must be even");
            if (splitImSize.Height % 4 != 0)
                throw new ArgumentException("Height must be divisible by 4");
            if (inputFormat == PixelFormat.Packed12Bit && (splitImSize.Width % 8 != 0))
                throw new ArgumentException("Width must be divisible by 8 for packed 12 bit input");
            if (inputFormat == PixelFormat.Packed12Bit && shiftBy != 0)
                throw new ArgumentException("Cannot shift 12 bit packed output");
            if (shiftBy > 15)
                throw new ArgumentException("Shift greater than 16");

            // Gain, the two offsets and both full-scale values are forwarded untouched; only the
            // pixel format is reduced to an int flag.
            MergeSplitGainImage((ushort*)toPtr.ToPointer(), (ushort*)fromPtr.ToPointer(), splitImSize.ToSizePI(), 
                shiftBy, gain, offsetLowGain, offsetHighGain, fullScaleResult, fullScaleRaw, inputFormat == PixelFormat.Packed12Bit ? 1 : 0);
        }

        #endregion // NativeAPI



        /// <summary>
        /// Because the aliases share values, BigEndian == Word and Native == Packed12Bit compare
        /// equal, so every check against Packed12Bit also matches Native.
        /// </summary>
        public enum PixelFormat
        {
            Word, Packed12Bit,
            // The spellings another part uses: 16-bit words (shifted) and packed 12-bit data.
            BigEndian = Word, Native = Packed12Bit
        }
    }
}
