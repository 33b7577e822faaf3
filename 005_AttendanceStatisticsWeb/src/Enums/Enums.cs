/*
 * Declares the keys of the printable reports and a message type choosing SMS, Email or Both; all
 * are numbered by position.
 */
namespace AttendanceStatistics.Web.Enums
{
    // The printable reports (PrintPanel switches on these)
    public enum ReportKey
    {
        TeacherAbsence,
        ContactTeacherAbsence,
        StudentsActivity,
        CourseDetailsReport,
        ActivityProtocol,
        CourseActivitiesReport,
        StudentAbsenceSummary,
        StudentCourseFuture
    }

    public enum MessageType
    {
        SMS,
        Email,
        Both
    }
}
