/*
 * Carries optional absence-control settings; every property is nullable, so a value that was never
 * set stays null instead of taking a default.
 */
using System;

namespace ELDANOR.Data.Controllers.Absence
{
    public class ControlOptions
    {
        public bool? AllowReason { get; set; }
        public DateTime? SemesterStartdate { get; set; }
        public bool? CountTooLateOnAbsenceStats { get; set; }
        public int? DaysBackRegistration { get; set; }
        public int? DaysForwardRegistration { get; set; }
    }
}
