/*
 * A FromDate to ToDate range with its ReportIntervalEnum type and a count of students.
 */
using System;

namespace ELDANOR.Data.Models.Absence
{
    public class ReportInterval
    {
        public ReportIntervalEnum Type { get; set; }

        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public int StudentsCount { get; set; }
    }
}
