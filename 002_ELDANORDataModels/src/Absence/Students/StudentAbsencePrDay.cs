/*
 * Holds one day's date together with that day's absence percentage.
 */
using System;

namespace ELDANOR.Data.Models.Absence.Students
{
    public class StudentAbsencePrDay
    {
        public DateTime date { get; set; }
        public decimal AbsencePercent { get; set; }
    }
}
