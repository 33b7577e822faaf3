/*
 * Bundles a student's registered absence events, the per-activity and per-course summaries and the
 * overall absence into one result; the lists start null until they are assigned.
 */
using System.Collections.Generic;
using ELDANOR.Data.Models.Absence.Students;

namespace ELDANOR.Data.Models.Absence
{
    public class AppStudentStatistics
    {
        public List<AbsenceEvent> StudentRegisteredAbsence { get; set; }
        public List<StudentAbsencePrActivity> StudentAbsencePrActivity { get; set; }
        public List<StudentAbsencePrCourse> StudentAbsencePrCourse { get; set; }
        public AbsenceData StudentAbsence { get; set; }
    }
}
