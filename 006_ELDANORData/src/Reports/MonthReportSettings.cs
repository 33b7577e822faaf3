/*
 * Bundles the inputs of a month report: student day records, a date range, layout colors, student
 * and contact details, school name, legal notice and lesson length. Layout, StudentInfo,
 * ContactPersonInfo and SchoolName get defaults, while the other properties start unset.
 */
using System;
using ELDANOR.Data.Models.Absence.Students;

namespace ELDANOR.Data.Controllers.Reports
{
    public class MonthReportSettings
    {
        public StudentAbsenceDayWithReasons[] StudentDays { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public MontReportLayoutSettings Layout { get; set; } = new MontReportLayoutSettings();
        public StudentInfo StudentInfo { get; set; } = new StudentInfo();
        public string SchoolName { get; set; } = "dalleFen Skolen";
        public string LegalNotice { get; set; }
        public ContactPersonInfo ContactPersonInfo { get; set; } = new ContactPersonInfo();
        public int LessonLength { get; set; }
    }
}
