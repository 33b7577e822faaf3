/*
 * Tests the monthly absence report: a PDF is built from generated settings and read back with
 * PdfSharp to count its pages, the report generator is fed prepared tables through
 * TableConnection, and emoji removal is checked on its own. Settings creates one day of data for
 * each calendar day in the range, so a longer range gives a longer report.
 */
using System;
using System.IO;
using System.Linq;
using ELDANOR.Data.Controllers.Absence.Generators;
using ELDANOR.Data.Controllers.Reports;
using ELDANOR.Data.Models.Absence.Students;
using PdfSharp.Pdf.IO;
using Xunit;

namespace ELDANOR.Tests.DataControllers
{
    public class MonthReportTests
    {
        /// <summary>
        /// Every day has 270 available minutes; days whose index is divisible by 3 get 90 absent
        /// minutes and a long student reason, and those divisible by 6 also get two teacher
        /// reasons, so January 1 has both and January 4 has only the student reason.
        /// </summary>
        private static MonthReportSettings Settings(DateTime from, DateTime to) => new MonthReportSettings
        {
            FromDate = from,
            ToDate = to,
            LessonLength = 45,
            LegalNotice = "Oplysningerne er fortrolige",
            StudentInfo = new ELDANOR.Data.Controllers.Reports.StudentInfo { fullName = "Anna Hansen", ssn = "010101-1234", activites = new[] { "1a" }, activityTypes = new[] { "EUD" } },
            ContactPersonInfo = new ContactPersonInfo { municipalCode = "101", contactFullName = "Bo Berg" },
            StudentDays = Enumerable.Range(0, (to - from).Days + 1).Select(i => new StudentAbsenceDayWithReasons
            {
                Date = from.AddDays(i),
                AvailableMinutes = 270,
                AbsenceMinutes = i % 3 == 0 ? 90 : 0,
                StudentReasons = i % 3 == 0 ? new[] { "Syg med feber og hovedpine hele formiddagen, kom i skole efter frokost" } : null,
                TeacherReasons = i % 6 == 0 ? new[] { "Kom for sent", "Gik tidligt" } : null
            }).ToArray()
        };

        /// <summary>
        /// One month must fit on exactly one page, while five months must need at least two.
        /// </summary>
        [Theory]
        [InlineData(1, 1)]
        [InlineData(5, 2)]
        public void MonthReport_WritesPdfWithPagesForTheDays(int months, int minPages)
        {
            var from = new DateTime(2026, 1, 1);
            // A unique temporary path keeps runs apart, and the finally block deletes the file
            // even when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            try
            {
                // The end date is the last day of the final month: from January 1 with 5 months,
                // AddMonths gives June 1 and AddDays(-1) gives May 31.
                new MonthReport(Settings(from, from.AddMonths(months).AddDays(-1))).Save(path);

                using var document = PdfReader.Open(path, PdfDocumentOpenMode.Import);
                Assert.True(document.PageCount >= minPages, $"{document.PageCount} pages");
                // For one month the page count must be exactly 1; for more months only the lower
                // bound applies.
                Assert.True(months > 1 || document.PageCount == 1);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void MonthReportGenerator_ListsEachCategoryOnce()
        {
            // The student's registered lessons in two activities of category EUD, read once per activity and once per day.
            var day = new DateTime(2026, 1, 5);
            // The lesson table is queued twice after the student table, in the order the generator
            // reads them.
            var lessons = TableConnection.Table(new[] { "SkemaBegivenhed_ID", "SkemaBrikkerAdminServers_ID", "SLI_ID", "RealStartDate", "RealStartDateTime",
                "RealEndDateTime", "status", "absenceMinutes", "minutesTotal", "Activity", "ActivityType" },
                new object[] { "E1", 1, 7, day, day.AddHours(8), day.AddHours(9), 0, 0, 60, "1a MA", "EUD" },
                new object[] { "E2", 1, 7, day, day.AddHours(10), day.AddHours(11), 2, 60, 60, "1a DA", "EUD" });
            var student = TableConnection.Table(new[] { "SLI_ID", "MunicipalCode", "StudentId", "StudentSsn", "StudentName", "CategoryCode", "ContactFullName" },
                new object[] { 7, "101", "s1", "010101-1234", "Anna Hansen", "", "Bo Berg" });

            var reports = ReportsGenerator.GenerateMonthReport(new TableConnection(student, lessons, lessons),
                new ReportsGenerator.ReportSettings { StudentId = "7", MonthDate = day, LessonLength = 45 });

            // Both activities are EUD, so the category must appear once rather than once per
            // lesson.
            Assert.Equal(new[] { "EUD" }, Assert.Single(reports).monthReportSettings.StudentInfo.activityTypes);
        }

        [Fact]
        public void RemoveEmoji_KeepsDanishLettersAndDropsEmoji()
        {
            // The input has a surrogate-pair emoji, Danish letters, quotes and spaces at both
            // ends; the result is trimmed, keeps the letters, doubles each single quote and
            // contains no surrogate characters.
            string text = MonthReport.RemoveEmoji(" Syg 😷 æøå 'x' ");
            Assert.StartsWith("Syg ", text);
            Assert.EndsWith(" æøå ''x''", text);
            Assert.DoesNotContain(text, char.IsSurrogate);
            // Null input returns an empty string rather than throwing.
            Assert.Equal("", MonthReport.RemoveEmoji(null));
        }
    }
}
