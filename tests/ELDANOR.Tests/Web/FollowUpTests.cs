/*
 * Drives the student detail page and the student's own page through their follow-up dialogs and
 * checks the JSON each save posts, plus one round-trip through the absence API service.
 * RenderStudentAsync is the shared entry for the detail-page tests: it registers the student,
 * starts the host, lets the caller adjust the StateManager, renders, and waits for the heading.
 * Bodies are compared as whole strings, so field order and escaping are part of what is checked.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Pages;
using AttendanceStatistics.Web.Services;
using Bunit;
using ELDANOR.Common.Absence;
using ELDANOR.Data.Models.Absence;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ELDANOR.Tests.Web
{
    // Absence follow-up actions: be-aware note and municipality access on the student page, a student's own reason
    // for an absence, and marking a follow-up; the student page's dialogs (watch, be-aware note, municipality access)
    // stay closed once closed. (The follow-up list itself is in MessageTests.)
    public class FollowUpTests : WebTestBase
    {
        /// <summary>
        /// The setUp callback runs after StartAsync, when the StateManager can be resolved, but
        /// before Render, so settings such as ExtendedMunicipalityAccess are in place when the page
        /// first draws its buttons.
        /// </summary>
        private async Task<IRenderedComponent<StudentDetail>> RenderStudentAsync(Action<StateManager> setUp = null)
        {
            Answers["student/GetStudentInfo"] = new AttendanceStatistics.Web.Models.Student { DisplayName = "Sara Elev", CurrentStudentLogin = "sara1", CurrentSLI_ID = 7 };
            await StartAsync();
            setUp?.Invoke(Services.GetRequiredService<StateManager>());
            var cut = Render<StudentDetail>(p => p.Add(x => x.StudentId, "sara1").Add(x => x.Graph, "info"));
            // Waiting on the heading makes sure the student info, whose CurrentSLI_ID the saves
            // post, has loaded before anything is clicked.
            cut.WaitForAssertion(() => Assert.Contains("Sara Elev", cut.Find("h1").TextContent));
            return cut;
        }

        [Fact]
        public async Task BeAwareNote_is_saved_for_the_student()
        {
            var cut = await RenderStudentAsync();

            Button(cut, "Open Special Before You Note").Click();
            cut.Find(".k-window textarea").Input("Has a hearing aid");
            Button(cut, "Save").Click();

            cut.WaitForAssertion(() => Assert.Equal("{\"noteText\":\"Has a hearing aid\",\"sliId\":7}", Bodies["student/CreateBeAwareNote"]));
        }

        [Fact]
        public async Task Municipality_access_dates_are_saved()
        {
            // ExtendedMunicipalityAccess is switched on before rendering because the "Manage
            // access" button is what the test uses next.
            var cut = await RenderStudentAsync(state => state.SiteSettings.webSiteSettings.ExtendedMunicipalityAccess = true);

            Button(cut, "Manage access").Click();
            cut.Find("#cv-date").Change("2026-04-01");
            cut.Find("#job-log-date").Change("2026-05-01");
            Button(cut, "Save").Click();

            // Each date typed into its input reaches the body as a yyyy-MM-dd string under its own
            // field, next to SLI_ID 7.
            cut.WaitForAssertion(() => Assert.Equal("{\"SLI_ID\":7,\"municipalityCvSearchDayLimit\":\"2026-04-01\",\"studentMunicipalityAPIPermission\":\"2026-05-01\"}",
                Bodies["student/SaveExtendedMunicipalityAccess"]));
        }

        [Theory]
        [InlineData("Add")]
        [InlineData("Open Special Before You Note")]
        [InlineData("Manage access")]
        public async Task A_dialog_closed_with_its_close_button_stays_closed_when_the_interval_changes(string opens)
        {
            var cut = await RenderStudentAsync(state => state.SiteSettings.webSiteSettings.ExtendedMunicipalityAccess = true);

            Button(cut, opens).Click();
            cut.Find(".k-window button[title='Close']").Click();
            // This re-renders the page the way an interval change does, so the check below sees
            // whether the closed dialog comes back on a fresh render.
            await cut.InvokeAsync(Services.GetRequiredService<StateManager>().NotifyStateChanged);

            Assert.Empty(cut.FindAll(".k-window"));
        }

        [Fact]
        public async Task Student_gives_a_reason_for_a_registered_absence()
        {
            Answers["student/GetStudentInfo"] = new AttendanceStatistics.Web.Models.Student { DisplayName = "Sara Elev", CurrentStudentLogin = "tea1", CurrentSLI_ID = 5 };
            // One illegal absence today, 60 of 60 minutes, with server id 2 and event id e1, the
            // two ids the reason post must echo back.
            Answers["student/GetStudentRegisteredAbsenceNew"] = new List<AbsenceEvent> { new() { EventId = "e1", ServerId = 2, Activity = "1a MA", ActivityDisplayName = "1a MA", StartDate = DateTime.Today, StartTime = DateTime.Today.AddHours(8), EndTime = DateTime.Today.AddHours(9), Status = AbsenceCodes.IllegalAbsence, MinutesAbsence = 60, MinutesTotal = 60 } };
            await StartAsync();
            var user = Services.GetRequiredService<UserAccessManager>();
            user.UserAccessLevel = AccessLevel.Student;
            // Student access, AllowStudentsReason and a seven-day StudentReasonDaysBack are set
            // before rendering so the page offers "Give reason" for today's event.
            user.UserVariablesObject.Absence.AllowStudentsReason = true;
            user.UserVariablesObject.Absence.StudentReasonDaysBack = 7;

            var cut = Render<StudentMyPage>();
            // Clicking inside WaitForAssertion retries until the event list has loaded and the
            // button exists.
            cut.WaitForAssertion(() => Button(cut, "Give reason").Click());
            cut.Find("#reasonText").Input("Doctor's appointment");
            cut.Find("#giveAllDay").Change(true);
            cut.Find(".dialog-actions .btn-primary").Click();

            cut.WaitForAssertion(() => Assert.Equal("{\"serverId\":2,\"eventId\":\"e1\",\"giveAllDay\":true,\"reason\":\"Doctor\\u0027s appointment\",\"student\":\"tea1\",\"SLI_ID\":5}", Bodies["student/GiveStudentReason"]));
            cut.WaitForAssertion(() => Assert.Contains("Doctor's appointment", cut.Find(".k-grid").TextContent));
        }

        [Fact]
        public async Task MarkFollowUp_posts_the_follow_up()
        {
            Answers["student/GetAbsenceFollowUp"] = new List<AttendanceStatistics.Web.Models.FollowupData> { new() { SLI_ID = 7 } };
            await StartAsync();
            var api = Services.GetRequiredService<AbsenceApiService>();
            var search = new ActivityTypeSearch { Activity = "1a MA" };
            await api.GetAbsenceFollowUpAsync(DateTime.Today, DateTime.Today, search);

            await api.MarkFollowUpAsync(new MarkFollowUp { Message = "Called home", MessageFrom = "tea1", SLI_IDs = new List<int> { 7 } });
            await api.GetAbsenceFollowUpAsync(DateTime.Today, DateTime.Today, search);

            Assert.Contains("\"Message\":\"Called home\"", Bodies["student/MarkFollowUp"]);
            Assert.Contains("\"SLI_IDs\":[7]", Bodies["student/MarkFollowUp"]);
            // Two GetAbsenceFollowUp requests show the read after MarkFollowUpAsync went to the
            // server again instead of being answered from the first result.
            Assert.Equal(2, System.Linq.Enumerable.Count(Requests, r => r.StartsWith("student/GetAbsenceFollowUp")));
        }
    }
}
