/*
 * Sorts exceptions from hardware SDKs into three categories (critical robot motion faults, reagent
 * leaks and scope communication failures) and supplies the user-facing text for leaks and scope
 * errors. Each check matches the exception itself or its immediate InnerException. The robot and
 * leak checks instead scan the direct InnerExceptions of an AggregateException.
 */
using Prinera.Fluidics.Hardware;
using Lego.Hardware;
using static Scanner.Hardware.CommandProcessor;
using System;
using System.Linq;

namespace Lego.Core
{
    /// <summary>
    /// Helper utilities for analyzing exceptions thrown by SDKs
    /// </summary>
    public static class ErrorUtils
    {
        public static string LEAK_DETECTED_INSTRUCTIONS => "Reagent leak detected inside the instrument. " +
            "Please review the flow cell alignment and tubing connections.";
        public static string LEAK_DETECTED_NO_CARRIER_INSTRUCTIONS => "Reagent leak detected inside the instrument. " +
            "Please review the flow cell alignment, tubing connections and verify there is nothing else on the reagent carrier that may be blocking the sensor.";
        public static string LEAK_DETECTED_AWAY_INSTRUCTIONS => "Reagent leak detected inside the instrument. " +
            "Please verify that the instrument has not been modified in any way, such as the removal of the reagent carrier";

        /// <summary>
        /// Returns true if ex is a critical robot exception, or an AggregateException holding one
        /// </summary>
        public static bool IsCriticalRobotError(Exception ex)
        {
            // Only the direct children of an AggregateException are checked, so a robot exception
            // nested one level deeper inside one of them is not found.
            if (ex is AggregateException aggregateException)
            {
                return aggregateException.InnerExceptions.Any(e => e is RobotIrrecoverableLostStepsException || e is RobotCriticalMotionException);
            }
            return ex.InnerException is RobotIrrecoverableLostStepsException ||
                ex.InnerException is RobotCriticalMotionException || ex is RobotIrrecoverableLostStepsException ||
                ex is RobotCriticalMotionException;
        }

        public static bool IsFlowCellLeaking(Exception ex)
        {
            if (ex is AggregateException aggregateException)
            {
                return aggregateException.InnerExceptions.Any(e => e is LeakDetectedException);
            }
            return ex.InnerException is LeakDetectedException || ex is LeakDetectedException;
        }

        public static string SCOPE_COMM_ERROR_TITLE => "Scope Communication Error";
        public static string SCOPE_COMM_ERROR_MSG => "Unable to communicate with the scope. Please try a manual imaging";

        /// <summary>
        /// This check does not walk the children of an AggregateException. For an aggregate,
        /// InnerException is its first inner exception, so only that one is tested.
        /// </summary>
        public static bool IsScopeCommException(this Exception ex)
        {
            if (ex is Scanner.Hardware.CommandProcessor.TimeoutException || ex.InnerException is Scanner.Hardware.CommandProcessor.TimeoutException)
            {
                return true;
            }
            if (ex is OlympusCommandException || ex.InnerException is OlympusCommandException)
            {
                return true;
            }
            return false;
        }
    }
}
