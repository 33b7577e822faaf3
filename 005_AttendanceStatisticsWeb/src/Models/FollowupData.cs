/*
 * Extends the shared follow-up record of the same name with a student number and a full name.
 */
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Models
{
    public class FollowupData : ELDANOR.Data.Models.Absence.FollowupData
    {
        public int StudentNumber { get; set; }
        public string FullName { get; set; }
    }
}
