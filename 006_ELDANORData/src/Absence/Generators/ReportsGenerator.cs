/*
 * Builds one monthly absence report per student row for a date interval. The overloads narrow down
 * to the list-based one. It reads student and contact details with an inline query, per-activity
 * absence from StudentAbsenceGenerator and day-by-day absence from StudentDaysGenerator, each on a
 * connection from the caller's IConnnectionCreator. For each student row it fills a
 * MonthReportSettings, builds a MonthReport from it and wraps that in a ReportSaverImpl, which the
 * caller writes out through SaveToFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;
using ELDANOR.Data.Controllers.Absence.Generators;
using System.Data.Common;
using ELDANOR.Data.Models.Absence.Students;
using ELDANOR.Data.Controllers.Reports;
using ELDANOR.Data.Models.Absence;

namespace ELDANOR.Data.Controllers.Absence.Generators
{
    public class ReportsGenerator
    {
        /// <summary>
        /// SqlInject is passed as the extra WHERE clause to both absence generators. StudentId must
        /// hold an integer ID for the single-student overload.
        /// </summary>
        public class ReportSettings
        {
            public string SchoolName { get; set; }
            public string LegalNotice { get; set; }
            public string StudentId { get; set; }
            public DateTime MonthDate { get; set; }
            public int LessonLength { get; set; }
            public string SqlInject { get; set; }
        }


        /// <summary>
        /// monthReportSettings is not set by the constructor; GenerateMonthReport assigns it right
        /// after construction.
        /// </summary>
        public class ReportSaverImpl: IReportSaver
        {

            public MonthReportSettings monthReportSettings { get; set; }

            private MonthReport report;

            public ReportSaverImpl(MonthReport report)
            {
                this.report = report;
            }

            public void SaveToFile(string path)
            {
                report.Save(path);
            }
        }


        /// <summary>
        /// Columns 1 to 6 are tested for DBNull by position, so they rely on the SELECT order in
        /// sql_usercategory. Reordering that list makes the checks test the wrong columns. SLI_ID
        /// is cast directly.
        /// </summary>
        static GuardianStudentInfo RowToStudentInfo(System.Data.DataRow row)
        {
            return new GuardianStudentInfo()
            {
                SLI_ID = (int)row["SLI_ID"],
                MunicipalCode = SqlHandler.IsDBNull(row, 1) ? null : (string)row["MunicipalCode"],
                StudentId = SqlHandler.IsDBNull(row, 2) ? null : (string)row["StudentId"],
                StudentSsn = SqlHandler.IsDBNull(row, 3) ? null : (string)row["StudentSsn"],
                StudentName = SqlHandler.IsDBNull(row, 4) ? null : (string)row["StudentName"],
                CategoryCode = SqlHandler.IsDBNull(row, 5) ? null : (string)row["CategoryCode"],
                ContactFullName = SqlHandler.IsDBNull(row, 6) ? null : (string)row["ContactFullName"],
            };

        }


        /// <summary>
        /// GenerateMonthReport calls GetConnection once for each of its three queries.
        /// </summary>
        public interface IConnnectionCreator
        {
            DbConnection GetConnection();
        }

        public interface IReportSaver
        {
            void SaveToFile(string path);

            MonthReportSettings monthReportSettings { get; set; }
        }

        public class GuardianStudentInfo
        {
            public int SLI_ID { get; set; }
            public string MunicipalCode { get; set; }
            public string StudentId { get; set; }
            public string StudentName { get; set; }
            public string StudentSsn { get; set; }
            public string CategoryCode { get; set; }
            public string ContactFullName { get; set; }
        }

        public static List<IReportSaver> GenerateMonthReport(IConnnectionCreator connectionCreator, ReportSettings settings)
        {
            var fromDate = ReportIntervalGenerator.GetFirstDayOfMonth(settings.MonthDate).Date;
            // toDate is the last day of fromDate's month at midnight, e.g. day 30 for a 30-day
            // month.
            var toDate = new DateTime(fromDate.Year, fromDate.Month, DateTime.DaysInMonth(fromDate.Year, fromDate.Month));
            return GenerateMonthReport(connectionCreator, settings, null, new ELDANOR.Data.Models.Absence.ReportInterval() { FromDate = fromDate, ToDate = toDate });
        }

        /// <summary>
        /// Convert.ToInt32 throws FormatException for non-numeric StudentId and gives 0 for null.
        /// </summary>
        public static List<IReportSaver> GenerateMonthReport(IConnnectionCreator connectionCreator, ReportSettings settings, string activityType, ELDANOR.Data.Models.Absence.ReportInterval reportInterval) {

            return GenerateMonthReport(connectionCreator, new List<int>() { Convert.ToInt32(settings.StudentId) }, settings, activityType, reportInterval);
        }

        public static List<IReportSaver> GenerateMonthReport(IConnnectionCreator connectionCreator, List<int> SLI_IDs, ReportSettings settings, string activityType, ELDANOR.Data.Models.Absence.ReportInterval reportInterval)
        {
            // The commented DECLARE block is inert; @IDs comes from the table-valued parameter
            // below. Internship values win over PAP values. With no contact names, ContactFullName
            // is a single space, which is trimmed to an empty string later. DISTINCT removes only
            // identical rows, so differing join values give a student several rows and several
            // reports. An ID with no SLI row gets no report.
            string sql_usercategory = @"
--DECLARE @IDs AS dbo.ELDANORIntID
--INSERT INTO @IDs 
--Select * From (VALUES
--(196863), (210040)
--) AS value(v)

Select Distinct SLI.ID As SLI_ID
, ISNULL(Students.Internship_MunicipalCode, PAP_GroupingCodes.Code) as MunicipalCode
, SLI.SLI_ID_Student as StudentId
, SLI.CPR as StudentSsn
, SLI.GivenName + ' ' + SLI.SurName as StudentName
, ISNULL(Students.Internship_CategoryCode, ISNULL(PAP_Users_Xref_SLI.CategoryCode, '')) as CategoryCode
, ISNULL(Students.Internship_ContactName, '') + ' ' + ISNULL(Students.Internship_ContactSurName, '') as ContactFullName
From SLI
Left Join PAP_Users_Xref_SLI on PAP_Users_Xref_SLI.SLI_ID = SLI.ID
Left Join PAP_Users on PAP_Users.ID = PAP_Users_Xref_SLI.PAP_Users_ID
Left Join PAP_GroupingCodes on PAP_GroupingCodes.ID = PAP_Users_Xref_SLI.PAP_GroupingCodes_ID
Left Join (Select Distinct SLI_ID, Internship_MunicipalCode, Internship_CategoryCode, Internship_ContactName, Internship_ContactSurName From Students Where UserTypes_ID = 1) As Students On Students.SLI_ID = SLI.ID

Where
SLI.ID In (Select ID From @IDs)
";

            var param = new List<SqlParameter>() { 
                SQL.ConvertToSQLParameter(SLI_IDs, "IDs"),
            };

            var studentList = SqlHandler.ReadToModelList(connectionCreator.GetConnection(), sql_usercategory, param, RowToStudentInfo).ToList();
            // Each of these three calls takes its own connection from connectionCreator.
            var activities = StudentAbsenceGenerator.GenerateStudentAbsencePrActivity(connectionCreator.GetConnection(), SLI_IDs, reportInterval.FromDate, reportInterval.ToDate, settings.SqlInject);

            var daysGrouping = StudentDaysGenerator.GenerateStudentDays(connectionCreator.GetConnection(), SLI_IDs, reportInterval.FromDate, reportInterval.ToDate, settings.SqlInject, true);

            List<IReportSaver> reports = new List<IReportSaver>();

            studentList.ForEach(s =>
            {
                // For activityTypes, an activityType other than null or "all" (in any case) keeps
                // only types equal to it, ignoring case; otherwise every non-empty type is kept.
                // Duplicates are then removed case-sensitively. This filter does not touch the
                // activities list or the days.
                var studentActivityTypes = activities.Where(x => x.SLI_ID == s.SLI_ID && !string.IsNullOrEmpty(x.activityType));

                // Starts empty, so a null daysGrouping or a student missing from it still yields a
                // report with no days.
                StudentAbsenceDayWithReasons[] days = new List<StudentAbsenceDayWithReasons>().ToArray();
                if (daysGrouping != null)
                {
                    var studentResult = daysGrouping.FirstOrDefault(x => x.Info.SLI_ID == s.SLI_ID);
                    if (studentResult != null)
                    {
                        days = studentResult.Days;
                    }
                }

                var legalNotice = settings.LegalNotice;

                // Trimming uses ?., so a null code or name stays null. activites lists every
                // non-empty activity for the student without removing duplicates.
                var monthReportSettings = new MonthReportSettings()
                {
                    FromDate = reportInterval.FromDate,
                    ToDate = reportInterval.ToDate,
                    LegalNotice = legalNotice,
                    StudentDays = days,
                    LessonLength = settings.LessonLength,
                    SchoolName = settings.SchoolName,
                    ContactPersonInfo = new ContactPersonInfo()
                    {
                        municipalCode = s.MunicipalCode?.Trim(),
                        contactFullName = s.ContactFullName?.Trim()
                    },
                    StudentInfo = new Reports.StudentInfo()
                    {
                        SLI_ID = s.SLI_ID,
                        Username = s.StudentId,
                        fullName = s.StudentName,
                        ssn = s.StudentSsn,
                        activites = activities.Where(x => x.SLI_ID == s.SLI_ID).Select(a => a.activity).Where(a => !string.IsNullOrEmpty(a)).ToArray(),
                        activityTypes = (activityType != null && activityType.ToLower() != "all" ? studentActivityTypes.Where(a => a.activityType.ToLower() == activityType.ToLower()).Select(a => a.activityType) : studentActivityTypes.Select(a => a.activityType).ToArray()).Distinct().ToArray(),
                        categorycode = s.CategoryCode
                    }
                };

                // The saver and the MonthReport share this same MonthReportSettings instance.
                var reportSaver = new ReportSaverImpl(new MonthReport(monthReportSettings));
                reportSaver.monthReportSettings = monthReportSettings;
                reports.Add(reportSaver);
            });

            return reports;
        }


    }
}
