/*
 * Turns DateTimes into short display strings relative to the device's current local date:
 * localized Today, Tomorrow or Yesterday words, times as 24-hour HH:mm, and otherwise the
 * culture's short date.
 */
using System;
using Talsalia.Resource;

namespace Talsalia.Helpers {
	/// <summary>
    /// If value is today, the return string is "Today".
    /// If value is tomorrow return will be "Tomorrow", yesterday "Yesterday", else only date as string 
	/// </summary>
    public static class DateToCustomStringConverter {
        public static string DateToString(DateTime dateTime) {
            var str = string.Empty;

            // Only date parts are compared, so any time of day today yields the Today word.
            var todayDate = DateTime.Now;
            if (todayDate.Date == dateTime.Date) {
                str = TalsaliaResources.Today;
            }
            else if (todayDate.Date.AddDays(1) == dateTime.Date) {
                str = TalsaliaResources.Tomorrow;
            }
            else if (todayDate.Date.AddDays(-1) == dateTime.Date) {
                str = TalsaliaResources.Yesterday;
            }
            else {
                // "d" is the current culture's short date pattern, so the text varies with the
                // device's culture.
                str = dateTime.Date.ToString("d");
            }

            return str;
        }

        /// <summary>
        /// A null value gives an empty string.
        /// </summary>
        public static string DateTimeToString(DateTime? dateTime, bool timeOnlyIfDateIsToday = true) {
            string output = string.Empty;

            var todayDate = DateTime.Now;

            if (dateTime.HasValue) {
                // With the flag set and the date being today only the time is returned; otherwise
                // the short date and the time are joined by a space.
                if (timeOnlyIfDateIsToday && todayDate.Date == dateTime.Value.Date) {
                    output = string.Format("{0:HH:mm}", dateTime);
                }
                else {
                    output = string.Format("{0:d} {0:HH:mm}", dateTime);
                }
            }

            return output;
        }

        public static string DateTimeToDateString(this DateTime? dateTime, bool emptyIfDateIsToday = true) {
            string output = string.Empty;

            var todayDate = DateTime.Now;

            if (dateTime.HasValue) {
                // A null value or, by default, today's date gives an empty string.
                if (emptyIfDateIsToday && todayDate.Date == dateTime.Value.Date) {
                    //leave empty
                }
                else {
                    output = string.Format("{0:d}", dateTime);
                }
            }

            return output;
        }

        /// <summary>
        /// Formats only the 24-hour time, or returns an empty string for null.
        /// </summary>
        public static string DateTimeToTimeString(this DateTime? dateTime) {
            string output = string.Empty;

            if (dateTime.HasValue) {
                output = string.Format("{0:HH:mm}", dateTime);
            }

            return output;
        }
    }
}
