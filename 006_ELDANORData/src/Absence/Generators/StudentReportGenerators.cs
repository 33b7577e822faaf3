// ReportIntervalGenerator, StudentAbsenceGenerator, StudentDaysGenerator: the project's own generators, written from their
// callers (ReportsGenerator, Absence.Settings). They summarise the lessons RegisteredAbsenceGenerator reads.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ELDANOR.Common.Absence;
using ELDANOR.Data.Models.Absence;
using ELDANOR.Data.Models.Absence.Students;

namespace ELDANOR.Data.Controllers.Absence.Generators
{
    public static class ReportIntervalGenerator
    {
        /// <summary>
        /// Keeps the input's Kind and drops the time, so the 17th of a month at 14:05 becomes the
        /// 1st of that month at midnight.
        /// </summary>
        public static DateTime GetFirstDayOfMonth(DateTime date) => new DateTime(date.Year, date.Month, 1, 0, 0, 0, date.Kind);

        /// <summary>The dates a student's statistics cover: this school year (from the course start), the current month, or the last 30 days.</summary>
        public static ReportInterval GetStudentInterval(DbConnection conn, string username, ReportIntervalEnum type)
        {
            DateTime today = DateTime.Today;
            // DateTime.Today has no time part, so ToDate is today at midnight.
            var interval = new ReportInterval { Type = type, ToDate = today };
            switch (type)
            {
                case ReportIntervalEnum.CurrentMonth:
                    interval.FromDate = GetFirstDayOfMonth(today);
                    break;
                case ReportIntervalEnum.ThisYear:
                case ReportIntervalEnum.Magic:
                    DateTime start = Settings.GetSemesterStartdate(conn, username);
                    // The semester start counts only when its year is after 1900 and it is not
                    // after today; a default or unset date, or one in the future, falls back to 1
                    // January of the current year.
                    interval.FromDate = start.Year > 1900 && start <= today ? start : new DateTime(today.Year, 1, 1);
                    break;
                default:
                    // Every other enum value lands here: 30 days back from today's midnight.
                    interval.FromDate = today.AddDays(-30);
                    break;
            }
            return interval;
        }
    }

    public static class StudentAbsenceGenerator
    {
        /// <summary>Per student and activity: the lessons held and how many of them the student attended, was late, or was absent.</summary>
        public static List<StudentAbsencePrActivity> GenerateStudentAbsencePrActivity(DbConnection connection, List<int> SLI_IDs, DateTime fromDate, DateTime toDate, string sqlInject)
        {
            // Passes true where StudentDaysGenerator passes includeNoAbsDays, then groups lessons
            // by student and activity, taking type and name from each group's first lesson. Total
            // counts every lesson, while the other four each count one status, so lessons with any
            // other status add to total only: 10 lessons with 7 attended, 1 late, 1 approved and 1
            // of another code give total 10, present 7, late 1, legal 1, illegal 0.
            return RegisteredAbsenceGenerator.GenerateStudentRegisteredAbsence(connection, SLI_IDs, fromDate, toDate, true, sqlInject)
                .GroupBy(e => new { e.SliId, e.Activity })
                .Select(g => new StudentAbsencePrActivity
                {
                    SLI_ID = g.Key.SliId,
                    activity = g.Key.Activity,
                    activityType = g.First().ActivityType,
                    name = g.First().ActivityDisplayName,
                    total = g.Count(),
                    present = g.Count(e => e.Status == AbsenceCodes.Attended),
                    late = g.Count(e => e.Status == AbsenceCodes.TooLate),
                    legal = g.Count(e => e.Status == AbsenceCodes.ApprovedAbsence),
                    illegal = g.Count(e => e.Status == AbsenceCodes.IllegalAbsence)
                })
                .ToList();
        }
    }

    public static class StudentDaysGenerator
    {
        /// <summary>Per student and day: minutes offered, minutes absent and the reasons given by the student, the office and the teacher.</summary>
        public static List<StudentAbsenceDaysInfo> GenerateStudentDays(DbConnection connection, List<int> SLI_IDs, DateTime fromDate, DateTime toDate, string sqlInject, bool includeNoAbsDays)
        {
            // Groups by student, taking login and name from the first lesson, then by the calendar
            // day of StartDate in ascending order, summing offered and absent minutes per day.
            // Each reason list drops null or blank texts; Reasons walks the lessons in turn and,
            // for each, takes student, admin and teacher text in that order, keeping duplicates,
            // so two lessons with the same student reason list it twice.
            return RegisteredAbsenceGenerator.GenerateStudentRegisteredAbsence(connection, SLI_IDs, fromDate, toDate, includeNoAbsDays, sqlInject)
                .GroupBy(e => e.SliId)
                .Select(s => new StudentAbsenceDaysInfo
                {
                    Info = new StudentInfo { SLI_ID = s.Key, UserName = s.First().StudentLogin, FullName = s.First().StudentName },
                    Days = s.GroupBy(e => e.StartDate.Date).OrderBy(d => d.Key).Select(d => new StudentAbsenceDayWithReasons
                    {
                        Date = d.Key,
                        AvailableMinutes = d.Sum(e => e.MinutesTotal),
                        AbsenceMinutes = d.Sum(e => e.MinutesAbsence),
                        StudentReasons = d.Select(e => e.StudentReason).Where(r => !string.IsNullOrWhiteSpace(r)).ToArray(),
                        AdminReasons = d.Select(e => e.AdminNote).Where(r => !string.IsNullOrWhiteSpace(r)).ToArray(),
                        TeacherReasons = d.Select(e => e.Note).Where(r => !string.IsNullOrWhiteSpace(r)).ToArray(),
                        Reasons = d.SelectMany(e => new[] { e.StudentReason, e.AdminNote, e.Note }).Where(r => !string.IsNullOrWhiteSpace(r)).ToArray()
                    }).ToArray()
                })
                .ToList();
        }
    }
}
