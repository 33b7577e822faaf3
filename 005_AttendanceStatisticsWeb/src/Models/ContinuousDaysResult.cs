/*
 * Adds a count of consecutive days and an optional end date to a ContinuousDay record.
 */
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Models
{
    public class ContinuousDaysResult : ContinuousDay
    {
        public int ConsecutiveDays { get; set; }
        public DateTime? EndDate { get; set; }
    }

}
