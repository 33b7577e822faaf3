/*
 * Absence for one day: illegal, late and legal minutes, plus a stored AbsencePercent that nothing
 * here derives from the minutes.
 */
using System;

namespace ELDANOR.Data.Models.Absence.Tendency
{
    public class AbsenceDay
    {
        public int AbsenceMinutes { get; set; }
        public double AbsencePercent { get; set; }
        public DateTime Day { get; set; }
        public int Illegal { get; set; }
        public int Late { get; set; }
        public int Legal { get; set; }
        public int Minutes { get; set; }
    }
}
