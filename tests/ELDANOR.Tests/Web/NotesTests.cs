/*
 * Renders StudentNotesPanel for one fixed student with a single editable note, then adds, edits
 * and deletes notes through the panel's buttons and dialogs. RenderNotesAsync registers the note
 * list, starts the host and waits for the note to show. Each test then compares the posted JSON
 * exactly and checks what the panel lists afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AttendanceStatistics.Web.Components.Panels;
using Bunit;
using ELDANOR.Data.Models.Absence;
using Xunit;

namespace ELDANOR.Tests.Web
{
    // Notes on the student detail page: add, edit and delete through the notes panel, its popup and the confirm dialog.
    public class NotesTests : WebTestBase
    {
        private static readonly AttendanceStatistics.Web.Models.Student Sara = new() { DisplayName = "Sara Elev", CurrentStudentLogin = "sara1", CurrentSLI_ID = 7 };

        private async Task<IRenderedComponent<StudentNotesPanel>> RenderNotesAsync()
        {
            Answers["student/GetStudentNotes"] = new List<NewNote> { new() { ID = 3, SLI_ID = 7, text = "Late often", owner = "tea1", notedate = new DateTime(2026, 3, 2), editable = true, UserGroup = "0" } };
            await StartAsync();
            var cut = Render<StudentNotesPanel>(p => p.Add(x => x.Student, Sara));
            cut.WaitForAssertion(() => Assert.Contains("Late often", cut.Markup));
            return cut;
        }

        [Fact]
        public async Task Adding_a_note_posts_it_and_lists_it()
        {
            // Set before RenderNotesAsync, which starts the host, so the create call has an
            // answer.
            Answers["student/CreateAbsenceNote"] = 11;
            var cut = await RenderNotesAsync();

            cut.Find(".btn-add-note").Click();
            cut.Find("textarea").Input("Called the parents");
            Button(cut, "Save").Click();

            // A new note is posted as type 0 and hidden from the student when no checkbox is
            // ticked.
            cut.WaitForAssertion(() => Assert.Equal("{\"noteText\":\"Called the parents\",\"SLI_ID\":7,\"type\":0,\"isVisibleForStudent\":false}", Bodies["student/CreateAbsenceNote"]));
            cut.WaitForAssertion(() => Assert.Contains("Called the parents", cut.Markup));
        }

        [Fact]
        public async Task A_note_the_server_refuses_is_not_listed()
        {
            var cut = await RenderNotesAsync();
            // Switched off after start, so the panel still loads but the create post that follows
            // is refused.
            SignedIn = false;

            cut.Find(".btn-add-note").Click();
            cut.Find("textarea").Input("Called the parents");
            Button(cut, "Save").Click();

            cut.WaitForAssertion(() => Assert.True(Bodies.ContainsKey("student/CreateAbsenceNote")));
            // The post is recorded, yet only the original note stays listed, with its one delete
            // button.
            cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".btn-delete-note")));
        }

        [Fact]
        public async Task Editing_a_counselor_only_note_posts_the_update()
        {
            var cut = await RenderNotesAsync();

            cut.Find(".btn-edit-note").Click();
            Assert.Equal("Late often", cut.Find("textarea").GetAttribute("value"));
            cut.Find("textarea").Input("Late twice a week");
            // Ticking the first checkbox is expected to post type 2; userGroup keeps the note's
            // own "0".
            cut.FindAll("input[type=checkbox]")[0].Change(true);
            Button(cut, "Update").Click();

            cut.WaitForAssertion(() => Assert.Equal("{\"Note_ID\":3,\"noteText\":\"Late twice a week\",\"SLI_ID\":7,\"type\":2,\"userGroup\":\"0\",\"isVisibleForStudent\":false}", Bodies["student/UpdateAbsenceNote"]));
            cut.WaitForAssertion(() => Assert.Contains("Late twice a week", cut.Markup));
        }

        [Fact]
        public async Task Deleting_a_note_asks_then_posts_and_removes_it()
        {
            var cut = await RenderNotesAsync();

            cut.Find(".btn-delete-note").Click();
            // The confirm dialog names the note by its text before anything is posted.
            Assert.Contains("Late often", cut.Find(".entity-name").TextContent);
            Button(cut, "Yes, delete").Click();

            cut.WaitForAssertion(() => Assert.Equal("{\"Note_ID\":3,\"entityType\":\"AbsenceNote\",\"SLI_ID\":7}", Bodies["student/DeleteAbsenceNote"]));
            // After the delete post the text must be gone from the panel.
            cut.WaitForAssertion(() => Assert.DoesNotContain("Late often", cut.Find(".app-panel").TextContent));
        }
    }
}
