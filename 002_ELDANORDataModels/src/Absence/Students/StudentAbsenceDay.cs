/*
 * Per-day absence for one student. StudentAbsenceDay holds the available and absent minutes as
 * floats and a Reasons array, and StudentAbsenceDayWithReasons adds student, admin and teacher
 * reason arrays. StudentAbsenceDaysInfo pairs a StudentInfo with those days.
 */
using System;

namespace ELDANOR.Data.Models.Absence.Students
{
    public class StudentAbsenceDaysInfo
    {
        public StudentInfo Info { get; set; }
        public StudentAbsenceDayWithReasons[] Days { get; set; }
    }
    
    public class StudentAbsenceDay
    {
        public DateTime Date { get; set; }
        public float AvailableMinutes { get; set; }
        public float AbsenceMinutes { get; set; }
        public string[] Reasons { get; set; }
    }
    
    public class StudentAbsenceDayWithReasons : StudentAbsenceDay
    {
        public string[] StudentReasons { get; set; }
        public string[] AdminReasons { get; set; }
        public string[] TeacherReasons { get; set; }
    }
}
