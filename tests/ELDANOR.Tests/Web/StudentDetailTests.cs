/*
 * Renders StudentDetail one section at a time, checking the request each section makes and a value
 * shown from its answer. Each theory case sets answers for every section, and the shown value
 * picks out the one section's data. Requests are matched by prefix, so extra query parameters do
 * not affect the result. The second test renders again with a new StudentId to show that the page
 * reloads grades when the student changes.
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
    // The student detail page, one section (Graph) at a time: each asks for its own data and shows it.
    public class StudentDetailTests : WebTestBase
    {
        /// <summary>
        /// One fixed date shared by all answers, which makes the formatted dates in the markup
        /// predictable.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 3, 2);

        [Theory]
        [InlineData("info", "student/GetStudentInfo?student=sara1", "Aarhusvej 1")]
        [InlineData("tendency", "student/GetStudentTendency?searchObject=sara1", "17,5%")]
        [InlineData("weeklyabsence", "student/GetStudentBarChart?searchObject=sara1", "Week 10")]
        [InlineData("activities", "student/GetStudentAbsencePrActivity?searchObject=sara1", "10%")]
        [InlineData("courses", "student/GetStudentAbsencePrCourse?searchObject=sara1", "Maths B")]
        [InlineData("events", "student/GetStudentRegisteredAbsenceNew?searchObject=sara1", "Dentist")]
        [InlineData("grades", "student/GetStudentGrades?searchObject=sara1", "Danish A")]
        [InlineData("history", "student/GetStudentAbsencePrDay?searchObject=sara1", "02-03-2026")]
        public async Task StudentDetail_section_shows_its_data(string graph, string request, string shown)
        {
            Answers["student/GetStudentInfo"] = new AttendanceStatistics.Web.Models.Student { DisplayName = "Sara Elev", CurrentStudentLogin = "sara1", CurrentSLI_ID = 7, Address = "Aarhusvej 1", City = "Aarhus" };
            // 70 absent minutes of 400 is 17.5 percent; the answer supplies the percent directly
            // and the page is expected to show it as 17,5%.
            Answers["student/GetStudentTendency"] = new AbsenceDaysResult { Events = new List<AbsenceDay> { new() { Day = Day, Minutes = 400, AbsenceMinutes = 70, AbsencePercent = 17.5 } } };
            // Illegal 33.5 plus present 66.5 make the total of 100; only the Week 10 label is
            // asserted.
            Answers["student/GetStudentBarChart"] = new BarChartResult { Items = new[] { new BarChartItem { WeekNumber = 10, Year = 2026, FirstDate = Day, Illegal = 33.5f, Total = 100, Present = 66.5f } }, Weeks = new[] { 10 } };
            // No percent is supplied, so the 10% shown must be computed from 40 illegal minutes
            // out of 400.
            Answers["student/GetStudentAbsencePrActivity"] = new List<StudentAbsencePrActivity> { new() { activity = "1a MA", total = 400, illegal = 40 } };
            Answers["student/GetStudentAbsencePrCourse"] = new List<StudentAbsencePrCourse> { new() { course = "MA-B", courseDescription = "Maths B", total = 400, late = 20 } };
            Answers["student/GetStudentRegisteredAbsenceNew"] = new List<AbsenceEvent> { new() { EventId = "e1", ActivityDisplayName = "1a MA", StartDate = Day, StartTime = Day.AddHours(8), EndTime = Day.AddHours(9), Status = AbsenceCodes.ApprovedAbsence, MinutesAbsence = 60, MinutesTotal = 60, StudentReason = "Dentist" } };
            Answers["student/GetStudentGrades"] = new List<Grades> { new() { DueDate = Day, CourseDescription = "Danish A", GradeValue = "10", GradeType = "Standpunkt" } };
            Answers["student/GetStudentAbsencePrDay"] = new List<StudentAbsencePrDay> { new() { date = Day, AbsencePercent = 12.5m } };
            await StartAsync();

            var cut = Render<StudentDetail>(p => p.Add(x => x.StudentId, "sara1").Add(x => x.Graph, graph));

            cut.WaitForAssertion(() => Assert.Contains(shown, cut.Markup));
            // Checked after the wait, so the request has certainly been made once the value shows.
            Assert.Contains(Requests, r => r.StartsWith(request));
        }

        [Fact]
        public async Task StudentDetail_another_student_shows_that_students_grades()
        {
            Answers["student/GetStudentInfo"] = new AttendanceStatistics.Web.Models.Student { DisplayName = "Sara Elev", CurrentStudentLogin = "sara1", CurrentSLI_ID = 7 };
            Answers["student/GetStudentGrades"] = new List<Grades> { new() { DueDate = Day, CourseDescription = "Danish A", GradeValue = "10" } };
            await StartAsync();
            var cut = Render<StudentDetail>(p => p.Add(x => x.StudentId, "sara1").Add(x => x.Graph, "grades"));
            cut.WaitForAssertion(() => Assert.Contains("Danish A", cut.Markup));

            Answers["student/GetStudentGrades"] = new List<Grades> { new() { DueDate = Day, CourseDescription = "Maths B", GradeValue = "7" } };
            // Only StudentId changes and Graph stays grades. The new answer appearing shows that
            // the page fetches grades again for the new student.
            cut.Render(p => p.Add(x => x.StudentId, "ole2"));
            cut.WaitForAssertion(() => Assert.Contains("Maths B", cut.Markup));
        }
    }
}
