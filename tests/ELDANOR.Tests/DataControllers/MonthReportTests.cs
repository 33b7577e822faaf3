using System;
using System.IO;
using System.Linq;
using ELDANOR.Data.Controllers.Reports;
using ELDANOR.Data.Models.Absence.Students;
using PdfSharp.Pdf.IO;
using Xunit;

namespace ELDANOR.Tests.DataControllers
{
    public class MonthReportTests
    {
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

        [Theory]
        [InlineData(1, 1)]
        [InlineData(5, 2)]
        public void MonthReport_WritesPdfWithPagesForTheDays(int months, int minPages)
        {
            var from = new DateTime(2026, 1, 1);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            try
            {
                new MonthReport(Settings(from, from.AddMonths(months).AddDays(-1))).Save(path);

                using var document = PdfReader.Open(path, PdfDocumentOpenMode.Import);
                Assert.True(document.PageCount >= minPages, $"{document.PageCount} pages");
                Assert.True(months > 1 || document.PageCount == 1);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void RemoveEmoji_KeepsDanishLettersAndDropsEmoji()
        {
            string text = MonthReport.RemoveEmoji(" Syg 😷 æøå 'x' ");
            Assert.StartsWith("Syg ", text);
            Assert.EndsWith(" æøå ''x''", text);
            Assert.DoesNotContain(text, char.IsSurrogate);
            Assert.Equal("", MonthReport.RemoveEmoji(null));
        }
    }
}
