/*
 * Renders pages and panels one at a time against canned answers and checks that text from those
 * answers reaches the markup. Each test registers the answers its page asks for before StartAsync,
 * renders with route parameters where the page needs them, and waits for the asynchronous load
 * before asserting. Where a page picks between endpoints by the selected graph or by the user's
 * role, the recorded request is matched by prefix to show which one was called.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AttendanceStatistics.Web.Pages;
using Bunit;
using ELDANOR.Common.Absence;
using ELDANOR.Data.Models.Absence;
using ELDANOR.Data.Models.Absence.Students;
using ELDANOR.Data.Models.Absence.Tendency;
using Xunit;

namespace ELDANOR.Tests.Web
{
    // The pages and panels that nothing reached before: each rendered where the app now places it.
    public class JoinedPagesTests : WebTestBase
    {
        private static readonly DateTime Day = new DateTime(2026, 3, 2);

        [Fact]
        public async Task MyActivities_lists_the_teachers_activities()
        {
            // The activity's Description is what the first check looks for, and its name "1a MA"
            // must be listed as well.
            Answers["activity/GetMyActivities"] = new List<TeacherActivity> { new() { Activity = "1a MA", ActivityType = "Hold", Description = "Mathematics", LastDate = Day } };
            await StartAsync();

            var cut = Render<MyActivities>();

            cut.WaitForAssertion(() => Assert.Contains("Mathematics", cut.Markup));
            Assert.Contains("1a MA", cut.Markup);
        }

        [Fact]
        public async Task MyCourses_lists_the_teachers_courses()
        {
            Answers["course/GetMyCourses"] = new List<CourseType> { new() { Course = "MA-B", Activity = "1a MA", Description = "Maths B", LastDate = Day } };
            await StartAsync();

            var cut = Render<MyCourses>();

            cut.WaitForAssertion(() => Assert.Contains("Maths B", cut.Markup));
        }

        [Fact]
        public async Task AllMissingRegs_shows_missing_and_approved_without_registration()
        {
            // The two lists name different teachers, so seeing both names proves the page reads
            // both endpoints.
            Answers["school/GetSchoolMissingRegistrations"] = new List<MissingRegistration> { new() { ActivityDisplayName = "2b DA", Course = "DA-A", FullName = "Anna Lærer", LastDate = Day, StartTime = "08:00", EndTime = "09:30" } };
            Answers["school/GetSchoolApprovedNoReg"] = new List<MissingRegistration> { new() { ActivityDisplayName = "3c EN", Course = "EN-B", FullName = "Bo Lærer", LastDate = Day, StartTime = "10:00", EndTime = "11:30" } };
            await StartAsync();

            var cut = Render<AllMissingRegs>();

            cut.WaitForAssertion(() => Assert.Contains("Anna Lærer", cut.Markup));
            Assert.Contains("Bo Lærer", cut.Markup);
        }

        [Theory]
        [InlineData("AbsenceInfo", "25%")]
        [InlineData("history", "12,5")]
        public async Task StudentDetail_shows_absence_statistics_and_history(string graph, string shown)
        {
            Answers["student/GetStudentInfo"] = new AttendanceStatistics.Web.Models.Student { DisplayName = "Sara Elev", CurrentStudentLogin = "sara1" };
            Answers["student/GetStudentAbsence"] = new AbsenceData { TotalMinutes = 400, Illegal = 60, Late = 20, Legal = 20 };
            Answers["student/GetStudentAbsencePrDay"] = new List<StudentAbsencePrDay> { new() { date = Day, AbsencePercent = 12.5m } };
            await StartAsync();

            var cut = Render<StudentDetail>(p => p.Add(x => x.StudentId, "sara1").Add(x => x.Graph, graph));

            cut.WaitForAssertion(() => Assert.Contains(shown, cut.Markup));
            // The history graph reads the per-day endpoint and AbsenceInfo the summary endpoint;
            // the expected prefix switches the same way.
            Assert.Contains(Requests, r => r.StartsWith(graph == "history" ? "student/GetStudentAbsencePrDay?searchObject=sara1" : "student/GetStudentAbsence?searchObject=sara1"));
        }

        [Fact]
        public async Task Activity_protocol_shows_each_students_lessons()
        {
            // The activity page is also given an empty student list, so that request has an answer
            // while the protocol graph loads.
            Answers["activity/GetActivityStudents"] = new List<AbsenceData>();
            Answers["activity/GetActivityProtocol"] = new List<ProtocolRow> { new() { login = "sara1", studentname = "Sara Elev", startDate = Day, lessonNumber = 1, status = AbsenceCodes.IllegalAbsence, weekNumber = 10, year = 2026 } };
            await StartAsync();

            var cut = Render<Activity>(p => p.Add(x => x.ActivityId, "1a MA").Add(x => x.Graph, "protocol"));

            cut.WaitForAssertion(() => Assert.Contains("Sara Elev", cut.Markup));
            // The red background is expected for the row's IllegalAbsence status.
            Assert.Contains("background-color:#f00", cut.Markup);
        }

        [Fact]
        public async Task Activity_day_to_day_report_lists_students()
        {
            Answers["activity/GetActivityStudents"] = new List<AbsenceData>();
            Answers["activity/GetStudentDays"] = new List<StudentAbsenceDaysInfo>
            {
                new() { Info = new StudentInfo { FullName = "Sara Elev", UserName = "sara1" }, Days = new[] { new StudentAbsenceDayWithReasons { Date = Day, AvailableMinutes = 300, AbsenceMinutes = 90, Reasons = new[] { "Syg" }, StudentReasons = new string[0], AdminReasons = new string[0], TeacherReasons = new string[0] } } }
            };
            await StartAsync();

            var cut = Render<Activity>(p => p.Add(x => x.ActivityId, "1a MA").Add(x => x.Graph, "daytoday"));

            cut.WaitForAssertion(() => Assert.Contains("Sara Elev", cut.Markup));
        }

        [Fact]
        public async Task Overview_for_a_headmaster_shows_todays_and_school_statistics()
        {
            // The same single-day result, 100 of 1000 minutes, answers both the today and the
            // school trend requests.
            var today = new AbsenceDaysResult { Events = new List<AbsenceDay> { new() { Day = DateTime.Today, Minutes = 1000, AbsenceMinutes = 100, AbsencePercent = 10 } } };
            Answers["common/GetTodaysSick"] = 3;
            Answers["school/GetTodaysAbsence"] = today;
            Answers["school/GetAbsenceDaysSchool"] = today;
            await StartAsync();

            var cut = Render<Overview>();

            // Both section headings must show, and the request check confirms the school trend was
            // fetched.
            cut.WaitForAssertion(() => Assert.Contains("Today's statistics", cut.Markup));
            Assert.Contains("School absence trend", cut.Markup);
            Assert.Contains(Requests, r => r.StartsWith("school/GetAbsenceDaysSchool?"));
        }

        [Fact]
        public async Task Course_students_for_a_headmaster_come_from_the_school_wide_list()
        {
            Answers["school/GetHeadmasterCourseAbsence"] = new List<AbsenceData> { new() { name = "Sara Elev", login = "sara1", TotalMinutes = 400, Illegal = 40 } };
            await StartAsync();

            var cut = Render<Course>(p => p.Add(x => x.CourseId, "MA-B").Add(x => x.Graph, "students"));

            cut.WaitForAssertion(() => Assert.Contains("Sara Elev", cut.Markup));
            // For this user the course page asks the school-wide headmaster endpoint, keyed by
            // courseId, instead of the course endpoint.
            Assert.Contains(Requests, r => r.StartsWith("school/GetHeadmasterCourseAbsence?courseId=MA-B"));
        }
    }
}
