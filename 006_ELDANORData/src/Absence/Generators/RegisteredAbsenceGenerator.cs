/*
 * Reads registered absence events from the database, for one or more students or for an activity,
 * and turns each result row into an AbsenceEvent. Every student overload ends in the list-based
 * overload. That overload loads an embedded SQL script, merges an optional extra WHERE clause into
 * it and runs it with its parameters. The activity method runs a second script. Both share
 * RowToAbsenceEvent, so columns that a script may not return are checked for before they are read.
 */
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

        /// <summary>
        /// Wraps the single ID in a one-element list so the list-based overload does the work.
        /// </summary>
        public static List<AbsenceEvent> GenerateStudentRegisteredAbsence(DbConnection connection, int SLI_ID, DateTime startDate, DateTime endDate, bool includeNoAbsDays, string injectedSqlWhere, bool includeAdminNotes = true, bool respectVisibleForStudent = false)
        {
            return GenerateStudentRegisteredAbsence(connection, new List<int>() { SLI_ID }, startDate, endDate, includeNoAbsDays, injectedSqlWhere, includeAdminNotes, respectVisibleForStudent);
        }

        /// <summary>
        /// Runs the same query, then hides notes the student may not see. Rows with no
        /// VisibleForStudent value map to false, so their notes are cleared too.
        /// </summary>
        public static List<AbsenceEvent> GenerateStudentRegisteredAbsenceForStudents(DbConnection connection, int SLI_ID, DateTime startDate, DateTime endDate, bool includeNoAbsDays, string injectedSqlWhere, bool includeAdminNotes = true, bool respectVisibleForStudent = false)
        {
            var events = GenerateStudentRegisteredAbsence(connection, new List<int>() { SLI_ID }, startDate, endDate, includeNoAbsDays, injectedSqlWhere, includeAdminNotes, respectVisibleForStudent);

            foreach (var evt in events)
            {
                if (!evt.VisibleForStudent)
                {
                    // Both are set to empty strings, not null; every other field keeps the value
                    // that was read.
                    evt.Note = "";
                    evt.NoteOwner = "";
                }
            }

            return events;
        }

        /// <summary>
        /// Passes null for the extra WHERE clause.
        /// </summary>
        public static List<AbsenceEvent> GenerateStudentRegisteredAbsence(DbConnection connection, int SLI_ID, DateTime startDate, DateTime endDate, bool includeNoAbsDays, bool includeAdminNotes = true, bool respectVisibleForStudent = false)
        {
            return GenerateStudentRegisteredAbsence(connection, SLI_ID, startDate, endDate, includeNoAbsDays, null, includeAdminNotes, respectVisibleForStudent);
        }

        /// <summary>
        /// Like the overload above, but also fixes includeNoAbsDays to false.
        /// </summary>
        public static List<AbsenceEvent> GenerateStudentRegisteredAbsence(DbConnection connection, int SLI_ID, DateTime startDate, DateTime endDate, bool includeAdminNotes = true, bool respectVisibleForStudent = false)
        {
            return GenerateStudentRegisteredAbsence(connection, SLI_ID, startDate, endDate, false, null, includeAdminNotes, respectVisibleForStudent);
        }

        public static List<AbsenceEvent> GenerateStudentRegisteredAbsence(DbConnection connection, List<int> SLI_IDs, DateTime startDate, DateTime endDate, bool includeNoAbsDays, string injectedSqlWhere, bool includeAdminNotes = true, bool respectVisibleForStudent = false)
        {
            // endDate is widened to the last millisecond of its day, so an end of 14:00 becomes
            // 23:59:59.999 on that day and the whole day is included. startDate keeps its time
            // part. DbType DateTime2 preserves that millisecond; SQL Server's datetime type would
            // round .999 up to midnight of the next day. LessonMustBeOver is always true here.
            var param = new List<SqlParameter>() { SQL.ConvertToSQLParameter(SLI_IDs, "IDs"), new SqlParameter("startDate", startDate), new SqlParameter() { DbType = System.Data.DbType.DateTime2, ParameterName = "endDate", Value = endDate.Date.AddDays(1).AddMilliseconds(-1) }, new SqlParameter("includeAdminNotes", includeAdminNotes), new SqlParameter("includeNoAbsDays", includeNoAbsDays), new SqlParameter("respectVisibleForStudent", respectVisibleForStudent), new SqlParameter("UtcOffset", DateTimeHelper.GetTimeZoneOffsetAsString()), new SqlParameter("LessonMustBeOver", true) };
            // The parameter names above must match those the script uses; injectedSqlWhere is
            // merged in before the script runs.
            var sql = SqlHandler.InjectSqlWhere(Helper.LoadResourceAsString("Resources.Sql.Absence.Student.StudentRegisteredAbsence.sql"), injectedSqlWhere);
            return SqlHandler.ReadToModelList(connection, sql, param, RowToAbsenceEvent);
        }

        /// <summary>
        /// searchObject carries the activity string, and endDate is widened to the end of its day
        /// as in the student query. No extra WHERE clause can be injected here.
        /// </summary>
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
            return SqlHandler.ReadToModelList(connection, sql, param, RowToAbsenceEvent);
        }

        /// <summary>
        /// Required columns use direct casts, so a DBNull or an unexpected type in any of them
        /// throws InvalidCastException. The other columns go through the SqlHandler.SafeGet
        /// helpers.
        /// </summary>
        private static AbsenceEvent RowToAbsenceEvent(System.Data.DataRow row)
        {
            var absenceEvent = new AbsenceEvent()
            {
                EventId = (string)row["SkemaBegivenhed_ID"],
                ServerId = (int)row["SkemaBrikkerAdminServers_ID"],
                SliId = (int)row["SLI_ID"],
                StartDate = (DateTime)row["RealStartDate"],
                StartTime = (DateTime)row["RealStartDateTime"],
                EndTime = (DateTime)row["RealEndDateTime"],
                Status = (AbsenceCodes)row["status"],
                MinutesAbsence = SqlHandler.SafeGetNumber(row, "absenceMinutes"),
                MinutesTotal = SqlHandler.SafeGetNumber(row, "minutesTotal"),

                Activity = SqlHandler.SafeGetString(row, "Activity"),
                ActivityDisplayName = SqlHandler.SafeGetString(row, "ActivityDisplayName"),
                ActivityDescription = SqlHandler.SafeGetString(row, "ActivityDescription"),
                ActivityShortDescription = SqlHandler.SafeGetString(row, "ActivityShortDescription"),

                Course = SqlHandler.SafeGetString(row, "Course"),
                CourseDescription = SqlHandler.SafeGetString(row, "Description"),
                CourseShortDescription = SqlHandler.SafeGetString(row, "DescriptionShort"),
                LessonNumber = SqlHandler.SafeGetString(row, "LEKTIONSNR"),
                Note = SqlHandler.SafeGetString(row, "note"),
                NoteOwner = SqlHandler.SafeGetString(row, "owner"),
                StudentLogin = SqlHandler.SafeGetString(row, "studentLogin"),
                StudentName = SqlHandler.SafeGetString(row, "studentName"),
                StudentReason = SqlHandler.SafeGetString(row, "Reason"),
                ActivityType = SqlHandler.SafeGetString(row, "ActivityType"),
                AdminNote = SqlHandler.SafeGetString(row, "AdminNote"),
            };

            // True only when the column exists, is not DBNull and holds true.
            absenceEvent.VisibleForStudent = SqlHandler.GetNames(row).Contains("VisibleForStudent") && row["VisibleForStudent"] != System.DBNull.Value && (bool)row["VisibleForStudent"];

            // Null when the column is absent or DBNull, otherwise the stored DateTime.
            absenceEvent.ReasonMaxreceivetimestamp = !SqlHandler.GetNames(row).Contains("Maxreceivetimestamp") ? null : row["Maxreceivetimestamp"] == System.DBNull.Value ? null : (DateTime?)row["Maxreceivetimestamp"];

            return absenceEvent;
        }

    }
}
