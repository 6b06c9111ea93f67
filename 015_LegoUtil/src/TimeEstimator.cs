/*
 * Formats completion estimates from a number of seconds, either as whole minutes remaining or as a
 * day word plus the clock time of the expected end.
 */
using FenteRia;
using Scanner.Data;
using System;
using System.Net.Mail;

namespace Lego.Util
{
    public static class TimeEstimator
    {
        public static string MakeShortCompletionMsg(int taskSeconds)
        {
            // Rounds up: 60 seconds gives "1 minute" with no plural s, 61 gives "2 minutes", and 0
            // gives "0 minutes".
            double estimatedTimeMinutes = Math.Ceiling(taskSeconds / 60.0);
            return "Estimated completion time: " + string.Format("{0} minute{1} remaining", estimatedTimeMinutes, estimatedTimeMinutes==1 ? string.Empty : "s");
        }

        public static string MakeLongCompletionMsg(long taskSeconds)
        {
            DateTime start = DateTime.Now;

            DateTime end = start.AddSeconds(taskSeconds);
            string estDay = GetDayEstimate(start, end);

            return "Estimated completion " + estDay + " at " + string.Format("{0:t}", end);
        }

        /// <summary>
        /// Compares calendar dates only, so 23:59 to 00:01 counts as tomorrow. Two or more days, or
        /// a negative difference, gives the English DayOfWeek name such as "Friday".
        /// </summary>
        public static string GetDayEstimate(DateTime start, DateTime end)
        {
            TimeSpan ts = end.Date - start.Date;
            if (ts.Days == 0)
                return "today";
            else if (ts.Days == 1)
                return "tomorrow";
            else
                return end.DayOfWeek.ToString();
        }
    }
}
