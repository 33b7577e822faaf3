/*
 * Drives the student page and report components through WebTestBase's fake HTTP layer, then checks
 * what reaches the JavaScript interop and the fake API. Each test fills Answers before StartAsync,
 * because StartAsync loads settings through the same handler. Each test then renders a component
 * and waits for its asynchronous loads with WaitForAssertion. Printing is checked through recorded
 * JSInterop invocations. The CSV test replaces an answer partway through, so the file list fetched
 * after the export differs from the list fetched when the dialog opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AttendanceStatistics.Web.Pages;
using Bunit;
using ELDANOR.Data.Models.Absence;
using ELDANOR.Data.Models.Common;
using Xunit;

namespace ELDANOR.Tests.Web
{
    // Reports (print panel), printing the page and the CSV export dialog.
    public class ReportTests : WebTestBase
    {
        /// <summary>
        /// Sets only the student info answer, so callers add any section answers before calling.
        /// The wait on the h1 makes sure the info load has finished before a test clicks anything.
        /// </summary>
        private async Task<IRenderedComponent<StudentDetail>> RenderStudentAsync(string graph)
        {
            Answers["student/GetStudentInfo"] = new AttendanceStatistics.Web.Models.Student { DisplayName = "Sara Elev", CurrentStudentLogin = "sara1", CurrentSLI_ID = 7 };
            await StartAsync();
            var cut = Render<StudentDetail>(p => p.Add(x => x.StudentId, "sara1").Add(x => x.Graph, graph));
            cut.WaitForAssertion(() => Assert.Contains("Sara Elev", cut.Find("h1").TextContent));
            return cut;
        }

        [Fact]
        public async Task PrintPanel_renders_the_course_future_report_and_prints_it()
        {
            Answers["student/GetStudentCourseFuture"] = new List<CourseInfo> { new() { course = "MA-B", description = "Maths B", totalMinutes = 400, illegal = 40, present = 360 } };
            var cut = await RenderStudentAsync("reports");

            // Index 1 is expected to be the course-future report link, so reordering the report
            // list breaks this test. The printer icon inside it is clicked, not the link itself.
            cut.FindAll(".report-link-item")[1].QuerySelector(".bi-printer").Click();

            cut.WaitForAssertion(() => Assert.Single(JSInterop.Invocations["PRINT.print"]));
            var print = JSInterop.Invocations["PRINT.print"][0];
            var markup = (string)print.Arguments[0];
            Assert.Contains("Name: sara1 - Sara Elev", markup);
            Assert.Contains("Absence: 40 Minutes", markup);
            Assert.Contains("MA-B", markup);
            var table = new AngleSharp.Html.Parser.HtmlParser().ParseDocument(markup);
            // The footer must span the whole table: the footer cells' colspans, with a missing
            // colspan counted as 1, must add up to the header column count. For example, five th
            // cells match one td with colspan 4 plus one plain td.
            Assert.Equal(table.QuerySelectorAll("thead th").Length, table.QuerySelectorAll("tfoot td").Sum(td => int.Parse(td.GetAttribute("colspan") ?? "1")));
            Assert.Equal(true, print.Arguments[1]);
            // Matched by prefix because further query parameters may follow the login.
            Assert.Contains(Requests, r => r.StartsWith("student/GetStudentCourseFuture?searchObject=sara1"));
        }

        [Fact]
        public async Task Protocol_report_of_a_school_year_lists_the_autumn_weeks_first()
        {
            await StartAsync();
            // The rows are given newest first, so the assertion shows the component sorts them
            // rather than keeping input order. 11 August 2025 is ISO week 33 and 5 January 2026 is
            // week 2.
            var rows = new List<ProtocolRow> { new() { login = "sara1", studentname = "Sara Elev", startDate = new DateTime(2026, 1, 5) }, new() { login = "sara1", studentname = "Sara Elev", startDate = new DateTime(2025, 8, 11) } };

            var cut = Render<AttendanceStatistics.Web.Components.Reports.ProtocolReport>(p => p.Add(x => x.Data, rows));

            cut.WaitForAssertion(() => Assert.Contains("Week number 2 - 2026", cut.Markup));
            // The range from 0 up to the week 2 label's position requires the week 33 label to
            // exist (IndexOf not -1) and to appear earlier.
            Assert.InRange(cut.Markup.IndexOf("Week number 33 - 2025"), 0, cut.Markup.IndexOf("Week number 2 - 2026"));
        }

        [Fact]
        public async Task Print_button_prints_the_page()
        {
            var cut = await RenderStudentAsync("info");

            Button(cut, "Print report").Click();

            // Asserted without a wait, so the click must reach window.print synchronously.
            Assert.Single(JSInterop.Invocations["window.print"]);
        }

        [Fact]
        public async Task CsvExport_posts_the_export_and_lists_the_new_file()
        {
            Answers["ExportData/GetInstitutes"] = new List<Institute> { new() { Id = 1, InstituteName = "Aarhus Gymnasium" } };
            Answers["ExportData/GetExportedFiles"] = new List<ExportedFile>();
            Answers["ExportData/ExportCSV"] = 12;
            await StartAsync();
            var cut = Render<Overview>();

            Button(cut, "Open CSV export").Click();
            cut.WaitForAssertion(() => Assert.Contains("Aarhus Gymnasium", cut.Find("#institute-select").TextContent));
            cut.Find("#from-date").Change("2026-02-01");
            cut.Find("#to-date").Change("2026-02-28");
            // Replaced before Generate is clicked, so the list fetched after the export holds the
            // new file while the list fetched on opening stayed empty.
            Answers["ExportData/GetExportedFiles"] = new List<ExportedFile> { new() { entityName = "Aarhus Gymnasium", createdDate = new DateTime(2026, 3, 2, 10, 0, 0), fromDate = new DateTime(2026, 2, 1), toDate = new DateTime(2026, 2, 28), fileDownloadLink = "files/export1.csv" } };
            Button(cut, "Generate CSV").Click();

            // The expected JSON fixes the property order, the midnight timestamps taken from the
            // date inputs, and an empty categories string when none are picked.
            cut.WaitForAssertion(() => Assert.Equal("{\"fromDate\":\"2026-02-01T00:00:00\",\"toDate\":\"2026-02-28T00:00:00\",\"entityName\":\"Aarhus Gymnasium\",\"categories\":\"\"}", Bodies["ExportData/ExportCSV"]));
            // The link's href must equal fileDownloadLink from the answer.
            cut.WaitForAssertion(() => Assert.NotNull(cut.Find("a.download-link[href='files/export1.csv']")));
        }
    }
}
