/*
 * Tests the watch popup on the student page and the monitored-students list against the fake API.
 * RenderStudentAsync sets whether the student is already monitored, which decides whether the page
 * shows Add or Monitored. The watch test posts through the popup, then renders the page again with
 * the monitored answer switched to true. The unwatch test clicks through the confirmation, and the
 * list test checks the query the page sends.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Pages;
using Bunit;
using ELDANOR.Common.Absence;
using ELDANOR.Data.Models.Absence;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ELDANOR.Tests.Web
{
    // Watching a student from the student page (WatchPopup), and the monitored-students page.
    public class WatchTests : WebTestBase
    {
        /// <summary>
        /// monitored becomes the IsStudentMonitored answer and is set before rendering, because the
        /// page reads it while loading.
        /// </summary>
        private async Task<IRenderedComponent<StudentDetail>> RenderStudentAsync(bool monitored)
        {
            Answers["student/GetStudentInfo"] = new AttendanceStatistics.Web.Models.Student { DisplayName = "Sara Elev", CurrentStudentLogin = "sara1", CurrentSLI_ID = 7 };
            Answers["common/IsStudentMonitored"] = monitored;
            await StartAsync();
            var cut = Render<StudentDetail>(p => p.Add(x => x.StudentId, "sara1").Add(x => x.Graph, "info"));
            cut.WaitForAssertion(() => Assert.Contains("Sara Elev", cut.Find("h1").TextContent));
            return cut;
        }

        [Fact]
        public async Task Watching_a_student_posts_the_reason_and_types()
        {
            var cut = await RenderStudentAsync(false);

            Button(cut, "Add").Click();
            // The .k-window selector limits the lookup to the Telerik popup window.
            cut.Find(".k-window textarea").Input("Often absent on Mondays");
            cut.Find("#tooLateCheck").Change(true);
            cut.Find("#wantEmailCheck").Change(true);
            cut.Find(".k-window .k-button-solid-primary").Click();

            // StartsWith leaves the fields after absenceLimit unchecked. The prefix still fixes
            // the property order, SLI_ID 7 from the student info, a null endDate, and false for
            // every option not ticked.
            cut.WaitForAssertion(() => Assert.StartsWith("{\"SLI_ID\":7,\"endDate\":null,\"reason\":\"Often absent on Mondays\",\"wantEmails\":true,\"wantSms\":false,\"tooLate\":true,\"legal\":false,\"illegal\":false,\"isAbsenceLimit\":false,\"absenceLimit\":0,",
                Bodies["student/WatchStudent"]));
            // The button turns to Monitored right after the post, while IsStudentMonitored is
            // still answered false.
            cut.WaitForAssertion(() => Assert.Contains("Monitored", cut.Find(".action-button.monitored").TextContent));

            // A new render of the page reads the flag from the answer again, now true.
            Answers["common/IsStudentMonitored"] = true;
            var again = Render<StudentDetail>(p => p.Add(x => x.StudentId, "sara1").Add(x => x.Graph, "info"));
            again.WaitForAssertion(() => Assert.Contains("Monitored", again.Find(".action-button.monitored").TextContent));
        }

        [Fact]
        public async Task Unwatching_a_student_asks_then_posts_the_removal()
        {
            var cut = await RenderStudentAsync(true);

            // Monitored opens the popup, Remove asks for confirmation, and Yes, delete sends the
            // removal.
            Button(cut, "Monitored").Click();
            Button(cut, "Remove").Click();
            Button(cut, "Yes, delete").Click();

            // Only the SLI_ID is posted for the removal.
            cut.WaitForAssertion(() => Assert.Equal("{\"SLI_ID\":7}", Bodies["student/RemovedMonitored"]));
        }

        [Fact]
        public async Task MonitoredStudents_lists_the_watched_students()
        {
            Answers["common/GetMonitoredStudents"] = new List<AbsenceData> { new() { SLI_ID = 7, name = "Sara Elev", login = "sara1", TotalMinutes = 400, Illegal = 40, reason = "Often absent" } };
            await StartAsync();
            // Set after StartAsync because start-up writes the access level from user info and
            // would overwrite it.
            Services.GetRequiredService<UserAccessManager>().UserAccessLevel = AccessLevel.Teacher;

            var cut = Render<MonitoredStudents>();

            cut.WaitForAssertion(() => Assert.Contains("Sara Elev", cut.Markup));
            // Only the activeOnly=true parameter is checked; the other query parameters may vary.
            Assert.Contains(Requests, r => r.StartsWith("common/GetMonitoredStudents?") && r.Contains("activeOnly=true"));
        }
    }
}
