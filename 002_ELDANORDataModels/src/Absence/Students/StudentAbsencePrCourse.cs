/*
 * Absence totals for one course and level.
 */
using System.Text.Json.Serialization;

namespace ELDANOR.Data.Models.Absence.Students
{
    public class StudentAbsencePrCourse
    {
        public string course { get; set; }
        public string courseLevel { get; set; }
        public string courseDescription { get; set; }
        public string courseShortDescription { get; set; }
        public int total { get; set; }
        public int late { get; set; }
        public int legal { get; set; }
        public int illegal { get; set; }
        public int present { get; set; }
        [JsonIgnore]
        public decimal AbsencePercent => total == 0 ? 0 : decimal.Round(((decimal)(illegal + late + legal) / total) * 100, 1);
    }
}
