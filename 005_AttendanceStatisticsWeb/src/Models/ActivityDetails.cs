/*
 * Carries absence totals in minutes for one activity, together with the student rows behind them,
 * and derives an absence percentage from those totals.
 */
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Models
{
    public class ActivityDetails
    {
        public string ActivityCode { get; set; }
        public string Description { get; set; }
        public string CourseDescription { get; set; }
        public string CourseLevel { get; set; }
        public int TotalStudents { get; set; }
        public int TotalMinutes { get; set; }
        public int AvailableMinutes { get; set; }
        public int LegalAbsence { get; set; }
        public int IllegalAbsence { get; set; }
        public int LateMinutes { get; set; }
        public int PresentMinutes { get; set; }
        public decimal AbsencePercent
        {
            get
            {
                // Example: AvailableMinutes 0 and TotalMinutes 200 make 200 the base; legal 10,
                // illegal 20 and late 10 give 40 / 200 * 100 = 20. Late minutes count as absence
                // here, and a zero base gives 0 instead of dividing by zero.
                int totalForCalc = AvailableMinutes > 0 ? AvailableMinutes : TotalMinutes;
                return totalForCalc != 0
                    ? ((decimal)(LegalAbsence + IllegalAbsence + LateMinutes) / totalForCalc) * 100
                    : 0;
            }
        }
        public List<AbsenceData> Students { get; set; } = new();
    }

}
