/*
 * Signs in at a chosen access level and renders the start redirect and the user's own pages
 * against canned answers. SignInAsAsync starts the host first and only then sets UserAccessLevel,
 * because the UserAccessManager is resolved from the started services; pages render after that, so
 * they see the level. Checks cover navigation targets, the order of listed students and the query
 * each page sent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Pages;
using Bunit;
using ELDANOR.Common.Absence;
using ELDANOR.Data.Models.Absence;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ELDANOR.Tests.Web
{
    // The main page's redirect and the signed-in user's own pages: my students, my missing registrations, the student's page.
    public class MyPagesTests : WebTestBase
    {
        private static readonly DateTime Day = new DateTime(2026, 3, 2);

        private async Task SignInAsAsync(AccessLevel level)
        {
            await StartAsync();
            Services.GetRequiredService<UserAccessManager>().UserAccessLevel = level;
        }

        [Theory]
        [InlineData(AccessLevel.InstitutionLeader, "http://localhost/overview")]
        [InlineData(AccessLevel.Student, "http://localhost/studentpage")]
        public async Task MainPage_sends_each_user_to_their_start_page(AccessLevel level, string start)
        {
            await SignInAsAsync(level);

            // No wait is needed: the URI is checked right after Render, so MainPage must navigate
            // during its first render.
            Render<MainPage>();

            Assert.Equal(start, Services.GetRequiredService<NavigationManager>().Uri);
        }

        [Theory]
        [InlineData(AccessLevel.Teacher)]
        [InlineData(AccessLevel.Lead)]
        public async Task MyStudents_lists_the_teachers_students_by_absence(AccessLevel level)
        {
            // Bo comes first in the answer with 10 illegal minutes and Sara second with 80; the
            // page is expected to reverse them, putting the higher absence first.
            Answers["teacher/GetTeacherAbsence"] = new List<AbsenceData>
            {
                new() { SLI_ID = 8, name = "Bo Elev", login = "bo2", TotalMinutes = 400, Illegal = 10, Present = 390 },
                new() { SLI_ID = 7, name = "Sara Elev", login = "sara1", TotalMinutes = 400, Illegal = 80, Present = 320 }
            };
            await SignInAsAsync(level);

            var cut = Render<MyStudents>();

            cut.WaitForAssertion(() => Assert.Contains("Bo Elev", cut.Markup));
            Assert.True(cut.Markup.IndexOf("Sara Elev") < cut.Markup.IndexOf("Bo Elev"));
            // The query searches by the signed-in login, tea1, and ends with CheckAllowed=true for
            // both Teacher and Lead.
            Assert.Contains(Requests, r => r.StartsWith("teacher/GetTeacherAbsence?searchObject=tea1&") && r.EndsWith("&CheckAllowed=true"));
        }

        [Fact]
        public async Task MyMissingRegs_lists_them_and_opens_the_activity()
        {
            Answers["teacher/GetTeacherMissingRegistrations"] = new List<MissingRegistration> { new() { Activity = "1aMA", ActivityDisplayName = "1a MA", Course = "MA-B", FullName = "Tina Teacher", LastDate = Day, StartTime = "08:00", EndTime = "09:30" } };
            await SignInAsAsync(AccessLevel.Teacher);

            var cut = Render<MyMissingRegs>();
            cut.WaitForAssertion(() => Assert.Contains("1a MA", cut.Find("tbody").TextContent));
            // Clicking the first row opens the activity by its Activity id, 1aMA, not by the
            // display name "1a MA".
            cut.Find("tbody tr").Click();

            Assert.Equal("http://localhost/activity/1aMA", Services.GetRequiredService<NavigationManager>().Uri);
            // The prefix also fixes the interval the page asks for.
            Assert.Contains(Requests, r => r.StartsWith("teacher/GetTeacherMissingRegistrations?startDate=2026-01-01&endDate=2026-12-31"));
        }

        [Fact]
        public async Task StudentMyPage_shows_the_students_own_info_and_visible_notes()
        {
            // CurrentStudentLogin is the signed-in login, tea1, which both requests below must
            // also carry.
            Answers["student/GetStudentInfo"] = new AttendanceStatistics.Web.Models.Student { DisplayName = "Sara Elev", CurrentStudentLogin = "tea1", CurrentSLI_ID = 5, City = "Aarhus" };
            Answers["student/GetStudentNotesForStudents"] = new List<NewNote> { new() { ID = 3, SLI_ID = 5, text = "Good progress", notedate = Day, isVisibleForStudent = true } };
            await SignInAsAsync(AccessLevel.Student);

            var cut = Render<StudentMyPage>();

            cut.WaitForAssertion(() => Assert.Contains("Good progress", cut.Markup));
            Assert.Contains("Aarhus", cut.Markup);
            Assert.Contains(Requests, r => r.StartsWith("student/GetStudentInfo?student=tea1"));
            Assert.Contains(Requests, r => r.StartsWith("student/GetStudentNotesForStudents?searchObject=tea1"));
        }
    }
}
