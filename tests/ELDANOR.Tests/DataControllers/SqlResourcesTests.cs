/*
 * Checks that every SQL statement the data layer loads by name is embedded in the data assembly,
 * that an unknown name fails with a readable message, and that two loaded statements accept their
 * substitutions. Load calls the loader by reflection and rethrows the inner exception, so tests
 * see the loader's own exception type instead of TargetInvocationException. Resource names appear
 * both with and without the Resources.Sql prefix, and both forms must resolve.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ELDANOR.Data.Controllers;
using Xunit;

namespace ELDANOR.Tests.DataControllers
{
    public class SqlResourcesTests
    {
        // Every name that the data layer passes to Helper.LoadResourceAsString.
        private static readonly string[] ResourceNames =
        {
            "Absence.CreateAbsenceNote.sql", "Absence.GetAbsenceSettings.sql", "Absence.GetAbsenceUsersForTimetableId.sql",
            "Absence.GetAllowReason.sql", "Absence.GetDaysBackRegistration.sql", "Absence.GetSemesterStartdate.sql",
            "App.GetAppMenuOrder.sql", "ItRules.GetItRulesText.sql", "Lending.GetLendingForUser.sql",
            "Resources.Sql.Absence.Activity.ActivityContinuousDays.sql", "Resources.Sql.Absence.Activity.ActivityRegisteredAbsence.sql",
            "Resources.Sql.Absence.Qr.QrCheckInReasonClear.sql", "Resources.Sql.Absence.Qr.QrCheckOutAbsenceReason.sql",
            "Resources.Sql.Absence.School.StudentAbsencePrDayForFollowup.sql", "Resources.Sql.Absence.Student.AbsenceFollowUpLog.sql",
            "Resources.Sql.Absence.Student.StudentRegisteredAbsence.sql", "Resources.Sql.Grades.GetGrades.sql",
            "Resources.Sql.MemberCard.GetMemberCardInfo.sql", "Resources.Sql.MemberCard.MemberCardGetDbField.sql",
            "Resources.Sql.MemberCard.MemberCardGetFieldValue.sql", "Resources.Sql.News.GetNewsFeed.sql", "Resources.Sql.News.GetNewsSettings.sql",
            "Sms.GetActiveAlerts.sql", "Sms.GetSmsAlertTemplateByLocation.sql", "Sms.GetSmsAlertTemplates.sql", "Sms.GetSmsLogForUsername.sql",
            "Sms.UpdateActivitiesSmsPhoneNumbers.sql", "Userinfo.GetUserInfo.sql", "Userinfo.GetUserInfoSettings.sql",
        };

        // Helper is internal to ELDANOR.Data.Controllers.
        private static string Load(string name)
        {
            // The assembly is reached through SqlHandler, a public type, and the Helper type is
            // then looked up by its full name within it.
            var load = typeof(SqlHandler).Assembly.GetType("ELDANOR.Data.Controllers.Helper")
                .GetMethod("LoadResourceAsString", BindingFlags.Public | BindingFlags.Static);
            try
            {
                return (string)load.Invoke(null, new object[] { name });
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        [Fact]
        public void EveryResourceTheCodeLoadsIsEmbedded()
        {
            var missing = new List<string>();
            foreach (var name in ResourceNames)
            {
                // A name counts as missing whether the loader throws InvalidOperationException or
                // returns blank text; all names are checked before asserting, so one failure lists
                // every missing resource.
                try { if (string.IsNullOrWhiteSpace(Load(name))) missing.Add(name); }
                catch (InvalidOperationException) { missing.Add(name); }
            }
            Assert.True(missing.Count == 0, "Not embedded: " + string.Join(", ", missing));
        }

        [Fact]
        public void UnknownResourceIsReported()
        {
            // A name that is not embedded must throw InvalidOperationException with a message
            // saying the resource was not found.
            var ex = Assert.Throws<InvalidOperationException>(() => Load("Absence.NoSuchStatement.sql"));
            Assert.Contains("Resource not found", ex.Message);
        }

        [Fact]
        public void InjectedWhereReachesTheStatAndTheLivePartOfRegisteredAbsence()
        {
            // The where clause names the Stat table; the statement must receive it as given at one
            // marker and with Stat removed at the other, and no marker comment may remain.
            var sql = SqlHandler.InjectSqlWhere(Load("Resources.Sql.Absence.Student.StudentRegisteredAbsence.sql"),
                "And (Absence_Stat_TimeTableNewEntries.ActivityType = 'X')");
            Assert.Contains("And (Absence_Stat_TimeTableNewEntries.ActivityType = 'X')", sql);
            Assert.Contains("And (Absence_TimeTableNewEntries.ActivityType = 'X')", sql);
            Assert.DoesNotContain("--@SQL_INJECT_WHERE", sql);
        }

        [Fact]
        public void FieldValueStatementTakesTheColumnByStringFormat()
        {
            // The statement holds a format placeholder for its column, so formatting with CardID
            // must give a Top 1 select of that column and leave no unfilled brace.
            var sql = string.Format(Load("Resources.Sql.MemberCard.MemberCardGetFieldValue.sql"), "CardID");
            Assert.Contains("Select Top 1 CardID", sql);
            Assert.DoesNotContain("{", sql);
        }
    }
}
