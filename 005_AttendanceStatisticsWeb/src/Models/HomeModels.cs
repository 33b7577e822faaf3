/*
 * Today's attendance summary, made of counts of students, present, absent and late, an average
 * absence figure, missing registrations, and a breakdown per activity type.
 */
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Models
{
    public class TodayStatistics
    {
        public int TotalStudents { get; set; }
        public int PresentToday { get; set; }
        public int AbsentToday { get; set; }
        public int LateToday { get; set; }
        public decimal AverageAbsenceToday { get; set; }
        public int MissingRegistrationsToday { get; set; }
        public List<ActivityTypeStats> ByActivityType { get; set; } = new();
    }

    public class ActivityTypeStats
    {
        public string ActivityType { get; set; } = string.Empty;
        public int StudentCount { get; set; }
        public int PresentCount { get; set; }
        public int AbsentCount { get; set; }
        /// <summary>
        /// Supplied as a stored value; nothing here computes it from the counts above.
        /// </summary>
        public decimal AbsencePercent { get; set; }
    }
}
