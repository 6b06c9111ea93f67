/*
 * Applies a cube source's load settings to a freshly read cube. It optionally converts the cube to
 * optical density with the working white spectrum and checks OD validity, which only logs a
 * warning. It then optionally baseline-subtracts in place and returns the cube, which may be a new
 * instance after conversion.
 */
using System;


using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;


namespace Mango.Data
{
    public static class CubeSourceHelpers
    {
        public static ICube ApplyLoadProcessing(this ICubeSource source, ICube cube)
        {
            if (source.Settings.WorkingWhiteSpectrum != null)
            {
                // Converting with a white spectrum needs non-OD input, so a cube already in OD
                // units is rejected.
                if (cube.Info.NativePixelUnits == EPixelUnitType.pu_OpticalDensity)
                    throw new Exception("Cannot conditionally wb a cube already in OD Units");
                cube = ImageOperations.ConvertToODUsingSpectrum(cube, source.Settings.WorkingWhiteSpectrum);
            }

            if (!ImageOperations.ValidateODImage(cube))
                Log.TraceWarning(String.Format("Image '{0}' is not a valid OD. . ", cube.Info.Name));



            // Baseline subtraction acts on the cube in place, under the standard unmix rules.
            if (source.Settings.WorkingBaselineSpectrum!=null)
            {
                ImageOperations.BaselineSubtract(cube, source.Settings.WorkingBaselineSpectrum, new StandardUnmixBehaviorRules());
            }

            return cube;
        }
    }
}
