/*
 * Renders the absence follow-up page inside MainLayout, so the dialogs and success notifications
 * shown over the page are present, and sends messages from it. RenderFollowUpAsync picks the first
 * activity option, waits for the student list and checks that the request carried that choice.
 * Each test then opens a dialog, sends, and compares the posted JSON and the notification text.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Pages;
using AttendanceStatistics.Web.Shared;
using Bunit;
using ELDANOR.Data.Models.Absence;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ELDANOR.Tests.Web
{
    // Messages from the absence follow-up page: to one student (SmsPopup) and to the selected students (BulkMessageDialog).
    public class MessageTests : WebTestBase
    {
        private async Task<IRenderedComponent<MainLayout>> RenderFollowUpAsync()
        {
            Answers["student/GetActivitiesAndActivityTypesNew"] = new List<string> { "Hold", "1a MA" };
            Answers["student/GetAbsenceFollowUp"] = new List<AttendanceStatistics.Web.Models.FollowupData>
            {
                new() { SLI_ID = 7, StudieNR = "sara1", GivenName = "Sara", SurName = "Elev (1007)", FullName = "Sara Elev", AbsencePercent = 22.5f, ContinoiusAbsenceDays = 3 },
                new() { SLI_ID = 8, StudieNR = "bo2", GivenName = "Bo", SurName = "Elev", AbsencePercent = 12f }
            };
            Answers["common/GetSMSTemplates"] = new List<SMSTemplate> { new() { ID = 4, Description = "Absence", TemplateText = "Please contact the office" } };
            await StartAsync();
            // The page is passed as the layout's Body through a RenderFragment that opens
            // AbsenceFollowUp at sequence 0.
            var cut = Render<MainLayout>(p => p.Add(x => x.Body, (RenderFragment)(b => { b.OpenComponent<AbsenceFollowUp>(0); b.CloseComponent(); })));
            // Option "0" is the first entry of the answered list, "Hold", which the request check
            // below looks for in the query.
            cut.WaitForElement("select.k-multiselect").Change(new[] { "0" });
            cut.WaitForAssertion(() => Assert.Contains("Sara Elev", cut.Markup));
            Assert.Contains(Requests, r => r.StartsWith("student/GetAbsenceFollowUp?") && r.Contains("Hold"));
            return cut;
        }

        [Fact]
        public async Task Message_to_one_student_uses_the_chosen_template()
        {
            var cut = await RenderFollowUpAsync();

            cut.Find("button[title='Send message']").Click();
            // Choosing template option "0" makes that template's text the message.
            cut.WaitForElement(".k-window select").Change("0");
            Assert.Equal("Send message to Sara Elev", cut.Find(".k-window-title").TextContent);
            Button(cut, "Send").Click();

            // The body carries Sara's StudieNR, sara1, as the student, with SMS on and email off.
            cut.WaitForAssertion(() => Assert.Equal("{\"message\":\"Please contact the office\",\"student\":\"sara1\",\"confidential\":false,\"allowReply\":false,\"isSms\":true,\"isEmail\":false,\"emailSubject\":\"\"}",
                Bodies["student/SendMessageToStudent"]));
            cut.WaitForAssertion(() => Assert.Equal("Message sent successfully to 1 recipient(s)", cut.Find(".k-notification-success .k-notification-content").TextContent));
            await cut.InvokeAsync(Services.GetRequiredService<StateManager>().NotifyStateChanged); // as when the interval changes
            // The dialog used for sending must not come back on that re-render.
            Assert.Empty(cut.FindAll(".k-window"));
        }

        [Fact]
        public async Task Message_to_the_selected_students_is_sent_in_bulk()
        {
            var cut = await RenderFollowUpAsync();

            var rows = cut.FindAll("tbody input.k-checkbox");
            rows[0].Change(true);
            // The checkboxes are looked up again because the first change re-renders the grid.
            cut.FindAll("tbody input.k-checkbox")[1].Change(true);
            cut.Find(".bulk-actions button").Click();
            cut.WaitForElement("#message-text").Input("Meeting on Monday");
            Button(cut, "Send").Click();

            // Both selected rows go out as SLI_IDs 7 and 8 in one request, and the notification
            // counts 2 recipients.
            cut.WaitForAssertion(() => Assert.Equal("{\"message\":\"Meeting on Monday\",\"SLI_IDs\":[7,8],\"confidential\":false,\"allowReply\":false,\"isSms\":true,\"isEmail\":false,\"emailSubject\":\"\"}",
                Bodies["student/SendMessageToStudents"]));
            cut.WaitForAssertion(() => Assert.Equal("Message sent to 2 recipient(s) and note added", cut.Find(".k-notification-success .k-notification-content").TextContent));
        }
    }
}
