/*
 * Switches each app menu entry on or off, one bool per entry.
 */
namespace ELDANOR.Data.Models.App
{
    public class AppMenuSettings
    {
        /// <summary>
        /// News, Grades, Timetable, Homework and YourInfo start enabled. Every other entry starts
        /// disabled until set.
        /// </summary>
        public bool News { get; set; } = true;
        public bool Grades { get; set; } = true;
        public bool Timetable { get; set; } = true;
        public bool Homework { get; set; } = true;
        public bool YourInfo { get; set; } = true;
        public bool StudentId { get; set; }
        public bool AbsenceRegistration { get; set; }
        public bool YourAbsence { get; set; }
        public bool Parking { get; set; }
        public bool LinkCollection { get; set; }
        public bool Feedback { get; set; }
        public bool ResetPassword { get; set; }
        public bool EmployeeId { get; set; }

        public bool StudentCallInSick { get; set; }
        public bool SchoolInformation { get; set; }
        public bool SMSSend { get; set; }
    }
}
