/*
 * Student extends StudentBase with a monitoring flag and an optional group. Guardian holds a name
 * and a phone number. DayAbsenceInfo carries one date's absence, its total and a value.
 */
using ELDANOR.Data.Models;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Models
{
    public class Student : StudentBase
    {
        public bool IsMonitored { get; set; }
        public string? MonitoringGroup { get; set; }
    }

    public class Guardian
    {
        public string? Name { get; set; }
        public string? Phone { get; set; }
    }


    public class DayAbsenceInfo
    {
        public double Absence { get; set; }
        public double Total { get; set; }
        public double Value { get; set; }
        public DateTime Date { get; set; }
    }
}
