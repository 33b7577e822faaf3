using System;
using System.Linq;

namespace ELDANOR.Common.Absence
{
    /// <summary>
    /// Computes a cutoff from a day of the month and reads the clock through DateTime.Now, which is
    /// local time.
    /// </summary>
    public static class CuttoffDayCalculator
    {
        /// <summary>
        /// Result is never negative. Example: cutoff 10 on day 15 gives the 1st of this month, so
        /// 14; cutoff 10 on day 5 gives the 10th of last month.
        /// </summary>
        public static int CalculateDaysBackBasedOnCutoffMonthDay(int cutoffMonthDay)
        {
            // Calculate the cutoff date based on the month day
            DateTime cutoffDate = CalculateCutoffDateBasedOnMonthDay(cutoffMonthDay);

            // Calculate the number of days back from today
            return (DateTime.Now.Date - cutoffDate.Date).Days;
        }

        /// <summary>
        /// On or after the cutoff day the period starts on the 1st of this month; before it, it
        /// starts on the cutoff day of the previous month. A cutoff of 0 or below always gives the
        /// 1st of this month.
        /// </summary>
        public static DateTime CalculateCutoffDateBasedOnMonthDay(int cutoffMonthDay)
        {
            DateTime today = DateTime.Now;
            int currentDay = today.Day;
            int currentMonthDays = DateTime.DaysInMonth(today.Year, today.Month);

            // Adjust cutoff day to valid range for the current month
            int adjustedCutoffDay = Math.Min(cutoffMonthDay, currentMonthDays);

            // Comparing with the clamped day keeps a cutoff of 31 reachable in a 30-day month: on
            // day 30 the result is already the 1st.
            if (currentDay >= adjustedCutoffDay)
            {
                // If today's date is on or after the cutoff day, return the first day of the current month
                return new DateTime(today.Year, today.Month, 1);
            }
            else
            {
                // If today's date is before the cutoff day, return the cutoff day of the previous month
                DateTime previousMonth = today.AddMonths(-1);
                // Tested against the unclamped cutoff, so cutoff 31 with a 28-day previous month
                // gives that month's 28th.
                if (DateTime.DaysInMonth(previousMonth.Year, previousMonth.Month) < cutoffMonthDay)
                {
                    // If the previous month doesn't have the cutoff day, use the last day of that month
                    return new DateTime(previousMonth.Year, previousMonth.Month, DateTime.DaysInMonth(previousMonth.Year, previousMonth.Month));
                }
                else
                {
                    // Only Year and Month of previousMonth are used, so the day clamping done by
                    // AddMonths has no effect here.
                    return new DateTime(previousMonth.Year, previousMonth.Month, cutoffMonthDay);
                }
            }
        }
    }

}
