/*
 * Checks the helper rules behind on-screen text: how server error codes become localized messages,
 * how dates near today are named, and how durations are formatted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Talsalia.Helpers;
using Talsalia.Resource;
using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;
using Xunit;

namespace Talsalia.Tests.Core
{
    /// <summary>The rules the screens rest on when they show server errors, dates and durations.</summary>
    public class HelperRulesTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test runs under en-GB. That culture
        /// fixes the short date and time patterns the assertions compare with.
        /// </summary>
        public HelperRulesTests()
        {
            CultureInfo.CurrentUICulture = CultureInfo.CurrentCulture = new CultureInfo("en-GB");
        }

        [Fact]
        public void ServerErrorCodesGetTheirLocalizedTextAndUnknownCodesStayVisible()
        {
            var text = ServerErrorMessages.GetLocalizedMessage(ServerErrorMessages.ERROR_CODE_NO_BANKCARD);
            Assert.False(string.IsNullOrWhiteSpace(text));
            Assert.NotEqual(ServerErrorMessages.ERROR_CODE_NO_BANKCARD, text);

            // An unknown code comes back unchanged, and whitespace gives an empty string. In a
            // list, null codes are skipped and the rest are joined by newlines, so the known
            // code's text is followed by "\nerror_x".
            Assert.Equal("error_not_known_here", ServerErrorMessages.GetLocalizedMessage("error_not_known_here"));
            Assert.Equal(string.Empty, ServerErrorMessages.GetLocalizedMessage(" "));
            Assert.Equal(text + "\nerror_x", ServerErrorMessages.GetLocalizedMessage(new List<string> { "error_no_bankcard", null, "error_x" }));
        }

        [Fact]
        public void DatesNearTodayAreNamedAndOthersUseTheShortDate()
        {
            var now = DateTime.Now;
            Assert.Equal(TalsaliaResources.Today, DateToCustomStringConverter.DateToString(now));
            Assert.Equal(TalsaliaResources.Tomorrow, DateToCustomStringConverter.DateToString(now.AddDays(1)));
            Assert.Equal(TalsaliaResources.Yesterday, DateToCustomStringConverter.DateToString(now.AddDays(-1)));
            // Five days ahead is neither yesterday, today nor tomorrow, so the culture's short
            // date is used.
            Assert.Equal(now.AddDays(5).ToString("d"), DateToCustomStringConverter.DateToString(now.AddDays(5)));

            Assert.Equal(now.ToString("HH:mm"), DateToCustomStringConverter.DateTimeToString(now));
            // For today, DateTimeToDateString returns nothing, leaving only the time to be shown.
            Assert.Equal(string.Empty, DateToCustomStringConverter.DateTimeToDateString(now));
        }

        [Fact]
        public void DurationsShowDaysPastADaySecondsNearTheEndAndASignWhenLate()
        {
            var from = new DateTime(2026, 12, 1, 8, 0, 0);
            // 90 minutes gives 01:30. 26 hours gives one day and 02:00, and 49 hours gives two
            // days and 01:00 with the plural label.
            Assert.Equal("01:30", DateDiffFormatter.FormatDateDiff(from, from.AddMinutes(90)));
            Assert.Equal($"1 {TalsaliaResources.Day}, 02:00", DateDiffFormatter.FormatDateDiff(from, from.AddHours(26)));
            Assert.Equal($"2 {TalsaliaResources.Days}, 01:00", DateDiffFormatter.FormatDateDiff(from, from.AddHours(49)));
            // With 5 as the third argument, a span of 4 minutes 30 seconds is shown with its
            // seconds.
            Assert.Equal("00:04:30", DateDiffFormatter.FormatDateDiff(from, from.AddSeconds(270), 5));
            // An end thirty minutes before the start gives -00:30.
            Assert.Equal("-00:30", DateDiffFormatter.FormatDateDiff(from.AddMinutes(30), from));
        }
    }
}
