using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.SqlClient;
using ELDANOR.Common.Absence;
using ELDANOR.Data.Controllers.Absence.Generators;
using ELDANOR.Data.Models.Absence;
using ELDANOR.Data.Models.Helpers;

namespace ELDANOR.Data.Controllers.Absence.Generators
{
    public class RegisteredAbsenceGenerator
    {

        public static List<AbsenceEvent> GenerateStudentRegisteredAbsence(DbConnection connection, int SLI_ID, DateTime startDate, DateTime endDate, bool includeNoAbsDays, string injectedSqlWhere, bool includeAdminNotes = true, bool respectVisibleForStudent = false)
        {
            return GenerateStudentRegisteredAbsence(connection, new List<int>() { SLI_ID }, startDate, endDate, includeNoAbsDays, injectedSqlWhere, includeAdminNotes, respectVisibleForStudent);
        }

        public static List<AbsenceEvent> GenerateStudentRegisteredAbsenceForStudents(DbConnection connection, int SLI_ID, DateTime startDate, DateTime endDate, bool includeNoAbsDays, string injectedSqlWhere, bool includeAdminNotes = true, bool respectVisibleForStudent = false)
        {
            var events = GenerateStudentRegisteredAbsence(connection, new List<int>() { SLI_ID }, startDate, endDate, includeNoAbsDays, injectedSqlWhere, includeAdminNotes, respectVisibleForStudent);

            foreach (var evt in events)
            {
                if (!evt.VisibleForStudent)
                {
                    evt.Note = "";
                    evt.NoteOwner = "";
                }
            }

            return events;
        }

        public static List<AbsenceEvent> GenerateStudentRegisteredAbsence(DbConnection connection, int SLI_ID, DateTime startDate, DateTime endDate, bool includeNoAbsDays, bool includeAdminNotes = true, bool respectVisibleForStudent = false)
        {
            return GenerateStudentRegisteredAbsence(connection, SLI_ID, startDate, endDate, includeNoAbsDays, null, includeAdminNotes, respectVisibleForStudent);
        }

        public static List<AbsenceEvent> GenerateStudentRegisteredAbsence(DbConnection connection, int SLI_ID, DateTime startDate, DateTime endDate, bool includeAdminNotes = true, bool respectVisibleForStudent = false)
        {
            return GenerateStudentRegisteredAbsence(connection, SLI_ID, startDate, endDate, false, null, includeAdminNotes, respectVisibleForStudent);
        }

        public static List<AbsenceEvent> GenerateStudentRegisteredAbsence(DbConnection connection, List<int> SLI_IDs, DateTime startDate, DateTime endDate, bool includeNoAbsDays, string injectedSqlWhere, bool includeAdminNotes = true, bool respectVisibleForStudent = false)
        {
            var param = new List<SqlParameter>() { SQL.ConvertToSQLParameter(SLI_IDs, "IDs"), new SqlParameter("startDate", startDate), new SqlParameter() { DbType = System.Data.DbType.DateTime2, ParameterName = "endDate", Value = endDate.Date.AddDays(1).AddMilliseconds(-1) }, new SqlParameter("includeAdminNotes", includeAdminNotes), new SqlParameter("includeNoAbsDays", includeNoAbsDays), new SqlParameter("respectVisibleForStudent", respectVisibleForStudent), new SqlParameter("UtcOffset", DateTimeHelper.GetTimeZoneOffsetAsString()), new SqlParameter("LessonMustBeOver", true) };
            var sql = SqlHandler.InjectSqlWhere(Helper.LoadResourceAsString("Resources.Sql.Absence.Student.StudentRegisteredAbsence.sql"), injectedSqlWhere);
            return SqlHandler.ReadToModelList(connection, sql, param, ReaderToAbsenceEvent);
        }

        public static List<AbsenceEvent> GenerateActivityRegisteredAbsence(DbConnection connection, string activity, DateTime startDate, DateTime endDate, bool activeOnly, bool? onlyCourseActivityActive = false)
        {
            var param = new List<SqlParameter>() {
                new SqlParameter("searchObject", activity),
                new SqlParameter("startDate", startDate),
                new SqlParameter() { DbType = System.Data.DbType.DateTime2, ParameterName = "endDate", Value = endDate.Date.AddDays(1).AddMilliseconds(-1) },
                new SqlParameter("activeOnly", activeOnly),
                new SqlParameter("onlyCourseActivityActive", onlyCourseActivityActive)
            };

            var sql = Helper.LoadResourceAsString("Resources.Sql.Absence.Activity.ActivityRegisteredAbsence.sql");
            return SqlHandler.ReadToModelList(connection, sql, param, ReaderToAbsenceEvent);
        }

        private static AbsenceEvent ReaderToAbsenceEvent(System.Data.DataRow myReader)
        {
            var ae = new AbsenceEvent()
            {
                EventId = (string)myReader["SkemaBegivenhed_ID"],
                ServerId = (int)myReader["SkemaBrikkerAdminServers_ID"],
                SliId = (int)myReader["SLI_ID"],
                StartDate = (DateTime)myReader["RealStartDate"],
                StartTime = (DateTime)myReader["RealStartDateTime"],
                EndTime = (DateTime)myReader["RealEndDateTime"],
                Status = (AbsenceCodes)myReader["status"],
                MinutesAbsence = SqlHandler.SafeGetNumber(myReader, "absenceMinutes"),
                MinutesTotal = SqlHandler.SafeGetNumber(myReader, "minutesTotal"),

                Activity = SqlHandler.SafeGetString(myReader, "Activity"),
                ActivityDisplayName = SqlHandler.SafeGetString(myReader, "ActivityDisplayName"),
                ActivityDescription = SqlHandler.SafeGetString(myReader, "ActivityDescription"),
                ActivityShortDescription = SqlHandler.SafeGetString(myReader, "ActivityShortDescription"),

                Course = SqlHandler.SafeGetString(myReader, "Course"),
                CourseDescription = SqlHandler.SafeGetString(myReader, "Description"),
                CourseShortDescription = SqlHandler.SafeGetString(myReader, "DescriptionShort"),
                LessonNumber = SqlHandler.SafeGetString(myReader, "LEKTIONSNR"),
                Note = SqlHandler.SafeGetString(myReader, "note"),
                NoteOwner = SqlHandler.SafeGetString(myReader, "owner"),
                StudentLogin = SqlHandler.SafeGetString(myReader, "studentLogin"),
                StudentName = SqlHandler.SafeGetString(myReader, "studentName"),
                StudentReason = SqlHandler.SafeGetString(myReader, "Reason"),
                ActivityType = SqlHandler.SafeGetString(myReader, "ActivityType"),
                AdminNote = SqlHandler.SafeGetString(myReader, "AdminNote"),
            };

            ae.VisibleForStudent = SqlHandler.GetNames(myReader).Contains("VisibleForStudent") && myReader["VisibleForStudent"] != System.DBNull.Value && (bool)myReader["VisibleForStudent"];

            ae.ReasonMaxreceivetimestamp = !SqlHandler.GetNames(myReader).Contains("Maxreceivetimestamp") ? null : myReader["Maxreceivetimestamp"] == System.DBNull.Value ? null : (DateTime?)myReader["Maxreceivetimestamp"];

            return ae;
        }

    }
}
