using AttendanceStatistics.Web.Managers;
using static AttendanceStatistics.Web.Managers.StateManager;

namespace AttendanceStatistics.Web.Extensions
{
    /// <summary>
    /// Extension methods for StateManager to reduce duplication
    /// </summary>
    public static class StateManagerExtensions
    {
        /// <summary>
        /// Gets the date range from the selected report interval
        /// </summary>
        public static (DateTime StartDate, DateTime EndDate) GetDateRange(
            this StateManager state,
            string context,
            DateTime? startOverride = null,
            DateTime? endOverride = null)
        {
            // The overrides are used only when both are given; a single override is ignored.
            if (startOverride.HasValue && endOverride.HasValue)
                return (startOverride.Value, endOverride.Value);

            // Any failure in the interval lookup falls back to the range from 1 January of the
            // current local year up to now.
            try
            {
                var selectedInterval = state.GetSelectedIntervalOrDefault(context);
                return (selectedInterval.FromDate, selectedInterval.ToDate);
            }
            catch
            {
                // Fallback to current year if interval not available
                return (new DateTime(DateTime.Now.Year, 1, 1), DateTime.Now);
            }
        }

        /// <summary>
        /// Gets the display value for absence amount based on current display mode
        /// </summary>
        public static string GetAbsenceAmount(this StateManager state, int MinutesAbsence)
        {
            // In Lessons mode, LessonLengthMinutes must be non-zero, or the decimal division
            // throws. For example, 100 minutes at 45 per lesson gives "2.22", and 90 minutes gives
            // "2".
            return state.CurrentAbsenceDisplayMode switch
            {
                AbsenceDisplayMode.Minutes => MinutesAbsence.ToString(),
                AbsenceDisplayMode.Lessons => ((decimal)MinutesAbsence/state.LessonLengthMinutes).ToString("0.##"),
                AbsenceDisplayMode.Hours => ((decimal)MinutesAbsence/60).ToString("0.##"),
                _ => "0"
            };
        }

        /// <summary>
        /// Formats a duration value for display based on current display mode
        /// </summary>
        public static string FormatAbsenceValue(this StateManager state, double minutes)
        {
            // This uses double division, so a zero lesson length gives an infinite value instead
            // of throwing. For example, 90 minutes in Hours gives "1.5". Unknown modes round to
            // whole minutes.
            return state.CurrentAbsenceDisplayMode switch
            {
                AbsenceDisplayMode.Hours => (minutes / 60.0).ToString("0.##"),
                AbsenceDisplayMode.Lessons => (minutes / state.LessonLengthMinutes).ToString("0.##"),
                AbsenceDisplayMode.Minutes => minutes.ToString(),
                _ => minutes.ToString("F0")
            };
        }

        /// <summary>
        /// Gets the unit label for absence display
        /// </summary>
        public static string GetAbsenceUnitLabel(this StateManager state)
        {
            // These are untranslated keys, and unknown modes are labelled as Minutes.
            return state.CurrentAbsenceDisplayMode switch
            {
                AbsenceDisplayMode.Hours => "Hours",
                AbsenceDisplayMode.Lessons => "Lessons",
                AbsenceDisplayMode.Minutes => "Minutes",
                _ => "Minutes"
            };
        }
    }
}
