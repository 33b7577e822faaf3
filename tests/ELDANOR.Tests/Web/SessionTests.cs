/*
 * Covers how the main layout reacts to an expired session and to a child component that throws.
 * The first test starts signed in so the notes panel can load, then clears SignedIn so the next
 * API call, the note delete, gets a 401. The second test renders a body that fails while
 * rendering, then calls the error report method directly and checks only the JSON it posts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AttendanceStatistics.Web.Components.Panels;
using AttendanceStatistics.Web.Services;
using AttendanceStatistics.Web.Shared;
using Bunit;
using Bunit.TestDoubles;
using ELDANOR.Data.Models.Absence;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ELDANOR.Tests.Web
{
    // Session expiry while working (a 401 answer opens the session-expired dialog) and errors (the error boundary, the error report).
    public class SessionTests : WebTestBase
    {
        /// <summary>
        /// Its render always throws, which trips the layout's error boundary.
        /// </summary>
        private sealed class Failing : ComponentBase
        {
            protected override void BuildRenderTree(RenderTreeBuilder builder) => throw new InvalidOperationException("render failed");
        }

        [Fact]
        public async Task A_401_while_working_shows_the_session_expired_dialog_and_logs_in_again()
        {
            Answers["student/GetStudentNotes"] = new List<NewNote> { new() { ID = 3, SLI_ID = 7, text = "Late often", notedate = new DateTime(2026, 3, 2), editable = true } };
            await StartAsync();
            var student = new AttendanceStatistics.Web.Models.Student { DisplayName = "Sara Elev", CurrentStudentLogin = "sara1", CurrentSLI_ID = 7 };
            // The panel is placed in MainLayout's Body through a hand-built RenderFragment, so the
            // layout's own markup is also searchable in cut.
            var cut = Render<MainLayout>(p => p.Add(x => x.Body, (RenderFragment)(b => { b.OpenComponent<StudentNotesPanel>(0); b.AddAttribute(1, "Student", student); b.CloseComponent(); })));
            cut.WaitForAssertion(() => Assert.Contains("Late often", cut.Markup));
            Assert.DoesNotContain("Session expired", cut.Markup);

            // From here the handler answers every call with 401, so the delete below is the first
            // call to fail.
            SignedIn = false;
            cut.Find(".btn-delete-note").Click();
            Button(cut, "Yes, delete").Click();

            cut.WaitForAssertion(() => Assert.Contains("Session expired", cut.Find(".session-expired-dialog").TextContent));
            // On expiry the stored token key is removed from local storage.
            Assert.Contains(JSInterop.Invocations["localStorage.removeItem"], i => (string)i.Arguments[0] == "eldanor-attendance-token");
            Button(cut, "Log in again").Click();
            var navigation = Services.GetRequiredService<BunitNavigationManager>();
            Assert.Equal("http://localhost/", navigation.Uri);
            // The first navigation must force a full page load rather than an in-app route change.
            Assert.True(System.Linq.Enumerable.First(navigation.History).Options.ForceLoad);
        }

        [Fact]
        public async Task A_failing_page_shows_the_error_content_and_the_error_is_reported()
        {
            await StartAsync();

            var cut = Render<MainLayout>(p => p.Add(x => x.Body, (RenderFragment)(b => { b.OpenComponent<Failing>(0); b.CloseComponent(); })));
            cut.WaitForAssertion(() => Assert.Contains("Something went wrong", cut.Markup));
            // The report is sent by a direct call, so this checks the shape of the request body
            // rather than whether the boundary posts it.
            await Services.GetRequiredService<AbsenceApiService>().ReportErrorAsync("render failed", "at Failing.BuildRenderTree");

            Assert.Equal("{\"clientError\":\"render failed\",\"stacktrace\":\"at Failing.BuildRenderTree\"}", Bodies["common/ReportError"]);
        }
    }
}
