/*
 * Formats the signed span between two DateTimes as hours:minutes, optionally with seconds, with a
 * day count in front above 24 hours and a minus sign when negative.
 */
using System;
using Talsalia.Resource;

namespace Talsalia.Helpers {
    public class DateDiffFormatter {
        public static string FormatDateDiff(DateTime from, DateTime to, int? showSecoundsInTheLastMinutes = null) {
            var output = string.Empty;

            var dateDiff = to.Subtract(from);

            if (showSecoundsInTheLastMinutes.HasValue) {
                // Seconds show only when the absolute difference is under the given number of
                // minutes; with no limit they never show.
                if (dateDiff.Duration() < TimeSpan.FromMinutes(showSecoundsInTheLastMinutes.Value)) {
                    output = FormatTimeSpan(dateDiff, showSecounds: true);
                }
                else {
                    output = FormatTimeSpan(dateDiff, showSecounds: false);
                }
            }
            else {
                output = FormatTimeSpan(dateDiff, showSecounds: false);
            }

            return output;
        }

        /// <summary>
        /// Format timespan in the following format: 00:00:00
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static string FormatTimeSpan(TimeSpan time, bool showSecounds) {
            string output = string.Empty;
            if (Math.Abs(time.TotalHours) > 24) {
                // For example 50 hours gives "2 Days, 02:00", with the day word taken from the
                // resources in singular or plural.
                output = string.Format("{0:%d} {1}, ", time, Math.Abs(time.Days) == 1 ? TalsaliaResources.Day : TalsaliaResources.Days);
            }
            //For iOS '\:' sign needs to be added in order to be escaped, for Android '\' doesn't have any effect.
            if (showSecounds) {
                output += string.Format("{0:hh\\:mm\\:ss}", time);
            }
            else {
                output += string.Format("{0:hh\\:mm}", time);
            }
            // Custom TimeSpan formats drop the sign, so it is added here; minus 90 minutes gives
            // "-01:30".
            if (time < TimeSpan.Zero) {
                output = "-" + output;
            }
            return output;
        }
    }
}
