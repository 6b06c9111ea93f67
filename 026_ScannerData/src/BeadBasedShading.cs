/*
 * Computes a normalized shading array from bead image stacks using an Acapella script.
 * GetNormalizedShading first checks zStep against the step fixed for the objective magnification.
 * It then sets the scalar parameters and pushes the home stack, the four offset stacks and their
 * offsets into the container. Finally it runs the BeadAnalysisCoefficients.m script and reads back
 * the "normalized" array. The container lives only for that call.
 */
using Acapella;
using FenteRia;
using Mango.Tiff;
using System;
using System.Collections.Generic;
using System.IO;

namespace Scanner.Data
{
    public static class BeadBasedShading
    {
        /// <summary>
        /// The numeric values 0 to 3 index offsetStacks. offsetLocations uses the same North, East,
        /// South, West order by literal index.
        /// </summary>
        public enum Direction
        {
            North,
            East,
            South,
            West
        }

        static private string coefficientsScriptPath;

        /// <summary>
        /// Builds the path from the script folder on the first call and reuses it on later calls.
        /// </summary>
        static private string GetCoefficientsScriptPath()
        {
            if (string.IsNullOrEmpty(coefficientsScriptPath))
            {
                coefficientsScriptPath = Path.Combine(AcapellaScriptRunner.ScriptFolder, "BeadAnalysisCoefficients.m");
            }
            return coefficientsScriptPath;
        }

        /// <summary>
        /// Only 4x, 10x and 20x are accepted; for example, 20 gives 0.5 microns. Any other value
        /// throws.
        /// </summary>
        static public double ZStepMicrons(int mag)
        {
            switch (mag)
            {
                case 4:
                    return 4.0;
                case 10:
                    return 1.0;
                case 20:
                    return 0.5;
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Objective magnification {0} is not supported by Bead Based Image Analysis.", mag));
            }
        }

        static public double SuggestedRegularization(int mag)
        {
            // Magnifications up to 10 give 1.0 and higher ones give 0.5. GetNormalizedShading does
            // not call this and defaults to 0.5 instead.
            return mag <= 10 ? 1.0 : 0.5;
        }

        static public float[,] GetNormalizedShading(AcapellaEngine engine,
          List<ushort[,]> homeStack,
          List<List<ushort[,]>> offsetStacks,
          List<SizeD> offsetLocations,
          int magnification,
          double zStep,
          int regularizationOrder = 3,
          double regularizationFactor = 0.5,
          int modelSize = 300)
        {
            double fromMicron = ZStepMicrons(magnification);
            // The match is exact, so for magnification 10 only 1.0 passes and 0.99 throws. An
            // unsupported magnification throws inside ZStepMicrons before this check.
            if (zStep != fromMicron)
            {
                throw new ArgumentException(string.Format("Invalid zStep: {0}, should be {1} for magnification {2}.",
                    zStep, fromMicron, magnification));
            }
            using (var vars = new AcapellaContainer())
            {
                vars.SetScalar(magnification, "magnification");
                vars.SetScalar(regularizationOrder, "regularizationOrder");
                vars.SetScalar(regularizationFactor, "regularizationFactor");
                // The script reads the model size under the name "model".
                vars.SetScalar(modelSize, "model");
                vars.SetScalar(zStep, "zStep");
                BeadAnalysisHelper.PushImages(engine, vars, homeStack, "homeImages");
                BeadAnalysisHelper.PushImages(engine, vars, offsetStacks[(int)Direction.North], "northImages");
                BeadAnalysisHelper.PushImages(engine, vars, offsetStacks[(int)Direction.East], "eastImages");
                BeadAnalysisHelper.PushImages(engine, vars, offsetStacks[(int)Direction.South], "southImages");
                BeadAnalysisHelper.PushImages(engine, vars, offsetStacks[(int)Direction.West], "westImages");
                BeadAnalysisHelper.PushOffset(engine, vars, offsetLocations[0], "northOffsets");
                BeadAnalysisHelper.PushOffset(engine, vars, offsetLocations[1], "eastOffsets");
                BeadAnalysisHelper.PushOffset(engine, vars, offsetLocations[2], "southOffsets");
                BeadAnalysisHelper.PushOffset(engine, vars, offsetLocations[3], "westOffsets");

                using (var script = new AcapellaScript())
                {
                    engine.ParseScript(script, GetCoefficientsScriptPath());
                    engine.RunScript(script, vars);
                }

                return vars.GetArray<float>("normalized");
            }
        }
    }
}
