/*
 * Absence figures for one course and level, with illegal, late, legal and present counts beside
 * totalMinutes.
 */
namespace ELDANOR.Data.Models.Absence
{
    public class CourseInfo
    {
        public string course { get; set; }
        public string courselevel { get; set; }
        public string description { get; set; }
        public int illegal { get; set; }
        public int late { get; set; }
        public int legal { get; set; }
        public int present { get; set; }
        public int totalMinutes { get; set; }
    }
}
