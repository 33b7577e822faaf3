/*
 * Tests for shared helpers: the monthly cutoff-day calculation, link-to-anchor conversion, the
 * language type to language code mapping, the time zone offset text and the StringValue attribute
 * lookup. The cutoff tests build their expected values from DateTime.Now instead of fixed dates,
 * so they hold on any day they run.
 */
using System;
using System.Text.RegularExpressions;
using ELDANOR.Common;
using ELDANOR.Common.Absence;
using ELDANOR.Data.Models.Absence;
using ELDANOR.Data.Models.Helpers;
using Xunit;

namespace ELDANOR.Tests.Common
{
    public class CommonTests
    {
        [Fact]
        public void CutoffOnFirstDayIsTheFirstOfThisMonth()
        {
            var today = DateTime.Now.Date;
            // With cutoff day 1 the cutoff is always the first of this month, and the days back
            // count is today.Day - 1; on the 15th that is 14.
            Assert.Equal(new DateTime(today.Year, today.Month, 1), CuttoffDayCalculator.CalculateCutoffDateBasedOnMonthDay(1));
            Assert.Equal(today.Day - 1, CuttoffDayCalculator.CalculateDaysBackBasedOnCutoffMonthDay(1));
        }

        [Fact]
        public void CutoffNotYetReachedFallsInThePreviousMonthClampedToItsLength()
        {
            var today = DateTime.Now.Date;
            var previous = today.AddMonths(-1);
            // On 15 March the 31st has not yet come, so the expected cutoff is the last day of
            // February, 28 or 29, because the day is clamped to that month's length.
            var expected = today.Day == DateTime.DaysInMonth(today.Year, today.Month)
                ? new DateTime(today.Year, today.Month, 1) // the cutoff 31, clamped to this month's length, is reached today
                : new DateTime(previous.Year, previous.Month, DateTime.DaysInMonth(previous.Year, previous.Month));
            Assert.Equal(expected, CuttoffDayCalculator.CalculateCutoffDateBasedOnMonthDay(31));
        }

        [Fact]
        public void LinksBecomeAnchorsAndExistingAnchorsStay()
        {
            var html = GlobalELDANORVariables.ConvertLinksToHref("See www.eldanor.dk and http://a.dk/x?y=1 today");
            Assert.Equal("See <a href=\"https://www.eldanor.dk\" target=\"_blank\">www.eldanor.dk</a> and <a href=\"http://a.dk/x?y=1\" target=\"_blank\">http://a.dk/x?y=1</a> today", html);
            Assert.Equal(html, GlobalELDANORVariables.ConvertLinksToHref(html));
        }

        [Theory]
        [InlineData(LanguageTypes.da_DK, LanguageCodes.da_DK)]
        [InlineData(LanguageTypes.no, LanguageCodes.nb_NO)]
        [InlineData(LanguageTypes.en_GB, LanguageCodes.en_US)]
        public void LanguageTypesMapToLanguageCodes(LanguageTypes type, LanguageCodes code)
        {
            Assert.Equal(code, GlobalELDANORVariables.Convert_LanguageTypes_To_LanguageCodes(type));
        }

        [Fact]
        public void TimeZoneOffsetIsWrittenAsSignedHoursAndMinutes()
        {
            var text = DateTimeHelper.GetTimeZoneOffsetAsString();
            var offset = DateTimeHelper.GetTimeZoneOffset();
            // The sign follows the offset, so a zero offset gives '+'; the rest is compared with
            // Duration, so an offset of -05:30 must read "-05:30".
            Assert.Matches(new Regex(@"^[+-]\d\d:\d\d$"), text);
            Assert.Equal(offset < TimeSpan.Zero ? '-' : '+', text[0]);
            Assert.Equal(offset.Duration(), TimeSpan.Parse(text.Substring(1)));
        }

        /// <summary>
        /// Second has no attribute, so GetStringValue is expected to return null for it, not an
        /// empty string.
        /// </summary>
        private enum Coded
        {
            [StringValue("A1")] First,
            Second
        }

        [Fact]
        public void StringValueIsReadFromTheAttribute()
        {
            Assert.Equal("A1", Coded.First.GetStringValue());
            Assert.Null(Coded.Second.GetStringValue());
        }
    }
}
