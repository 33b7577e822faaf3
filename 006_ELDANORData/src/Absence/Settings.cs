/*
 * Loads absence settings for a user from SQL resources: the main settings object, the semester
 * start date and whether reasons are allowed. GetAbsenceSettings reads three result sets from one
 * query, namely settings rows, colour rows and page rows, and combines them into one
 * AbsenceSettings. The other two methods run a single reader query and close it before returning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using static ELDANOR.Common.App;
using ELDANOR.Data.Models.Absence;
using ELDANOR.Data.Utilities.Database;
using ELDANOR.Common.Absence;
using ELDANOR.Data.Controllers;
using ELDANOR.Data.Controllers.Absence.Generators;
using ELDANOR.Data.Utilities;
using ELDANOR.Data.Utilities.Cs;
using System.Data.SqlTypes;

namespace ELDANOR.Data.Controllers.Absence
{
    public static class Settings
    {
        public static async Task<AbsenceSettings> GetAbsenceSettings(DbConnection conn, string username)
        {
            var sql = Helper.LoadResourceAsString("Absence.GetAbsenceSettings.sql");

            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter { ParameterName = "@username", Value = username, SqlDbType = SqlDbType.NVarChar });

            var ds = await SqlHandler.FillDataSetAsync(cmd);

            var dtSettings = ds.Tables[0];

            var settings = new AbsenceSettings();

            // A user with no settings row gets null instead of a default object.
            if (dtSettings.Rows.Count == 0)
                return null;

            // AllowStudentsReason becomes true if any row allows it. Every other setting below
            // comes from the first row only.
            foreach (DataRow dr in dtSettings.Rows)
            {
                if (!settings.AllowStudentsReason && (bool)dr["AllowStudentsReason"])
                {
                    settings.AllowStudentsReason = (bool)dr["AllowStudentsReason"];
                    break;
                }
            }

            settings.ShowAbsenceReason = settings.AllowStudentsReason;
            settings.TooLate = (int)dtSettings.Rows[0]["TooLate"];
            settings.ShowPercentOnStudentStat = (bool)dtSettings.Rows[0]["ShowPercentOnStudentStat"];
            // With a cutoff day in use, both day counts come from the calculator, and the DaysBack
            // columns of the row are ignored.
            if ((bool)dtSettings.Rows[0]["UseCutoffDay"])
            {
                int daysBackBasedOnCutoffMonthDay = CuttoffDayCalculator.CalculateDaysBackBasedOnCutoffMonthDay((int)dtSettings.Rows[0]["CutoffDayOfMonth"]);
                settings.DaysBack = daysBackBasedOnCutoffMonthDay;
                settings.StudentReasonDaysBack = daysBackBasedOnCutoffMonthDay;
            }
            else
            {
                settings.DaysBack = (int)dtSettings.Rows[0]["DaysBack"];
                settings.StudentReasonDaysBack = (int)dtSettings.Rows[0]["StudentReasonDaysBack"];
            }
            settings.UseCards = (bool)dtSettings.Rows[0]["UseCards"];
            settings.ShowCourse = (bool)dtSettings.Rows[0]["ShowCourse"];
            settings.ShowActivity = (bool)dtSettings.Rows[0]["ShowActivity"];
            settings.ShowGrades = (bool)dtSettings.Rows[0]["ShowGrades"];
            // This runs a further lookup on the same connection, after the data set has been
            // filled.
            settings.ReportInterval = ReportIntervalGenerator.GetStudentInterval(conn, username, (ReportIntervalEnum)dtSettings.Rows[0]["TimeIntervalForCalculation"]);
            // A null in any of these three columns counts as 0 or false.
            settings.ViewAccessDaysBack = dtSettings.Rows[0]["ViewAccessDaysBack"] == DBNull.Value ? 0 : (int)dtSettings.Rows[0]["ViewAccessDaysBack"];
            settings.ViewAccessDaysForward = dtSettings.Rows[0]["ViewAccessDaysForward"] == DBNull.Value ? 0 : (int)dtSettings.Rows[0]["ViewAccessDaysForward"];
            settings.ShowAdminTeacherNotes = dtSettings.Rows[0]["ShowAdminTeacherNotesInApp"] != DBNull.Value && (bool)dtSettings.Rows[0]["ShowAdminTeacherNotesInApp"];

            var dtColors = ds.Tables[1];
            foreach (DataRow dr in dtColors.Rows)
            {
                var type = (int)dr["type"];
                var color = dr["htmlcolour"].ToString();

                // Only the types 0 to 3 set a colour, and any other type is skipped. If two rows
                // share a type, the later row wins.
                switch (type)
                {
                    case 0:
                        settings.AbsenceColorPresent = color;
                        break;
                    case 1:
                        settings.AbsenceColorLate = color;
                        break;
                    case 2:
                        settings.AbsenceColorLegal = color;
                        break;
                    case 3:
                        settings.AbsenceColorIllegal = color;
                        break;
                }
            }

            var dtPages = ds.Tables[2];
            // With no page rows, Pages is left as the AbsenceSettings object sets it. Otherwise it
            // lists each distinct page number once, cast to AbsencePage.
            if (dtPages.Rows.Count != 0)
            {
                settings.Pages = new List<AbsencePage>();
                foreach (DataRow dr in dtPages.Rows)
                {
                    var page = (AbsencePage)(int)dr["Page"];
                    if (!settings.Pages.Contains(page))
                    {
                        settings.Pages.Add(page);
                    }
                }
            }

            return settings;
        }

        /// <summary>
        /// Returns the student's course start date, or the fixed fallback DateTime built below when
        /// there is no row or the value is null. This method runs synchronously.
        /// </summary>
        public static DateTime GetSemesterStartdate(DbConnection conn, string username)
        {
            SqlHandler.InjectProtect(ref username);

            var sql = Helper.LoadResourceAsString("Absence.GetSemesterStartdate.sql");

            DbCommand SQLCmd = conn.CreateCommand();
            SQLCmd.CommandText = sql;

            SQLCmd.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter { ParameterName = "@username", Value = username, SqlDbType = SqlDbType.NVarChar });

            DbDataReader SQLdr = SQLCmd.ExecuteReader();
            if (!SQLdr.HasRows)
            {
                SQLdr.Close();
                return new DateTime(1900, 1, 1);
            }

            SQLdr.Read();
            DateTime date = SQLdr["ELEV_I_SKOLEFORLOB_StartDato"] != DBNull.Value ? (DateTime)SQLdr["ELEV_I_SKOLEFORLOB_StartDato"] : new DateTime(1900, 1, 1);

            SQLdr.Close();

            return date;
        }

        /// <summary>
        /// Returns whether the query finds any row for the user. No column of the result is read.
        /// </summary>
        public static bool GetAllowReason(DbConnection conn, string username)
        {
            var sql = Helper.LoadResourceAsString("Absence.GetAllowReason.sql");

            DbCommand SQLCmd = conn.CreateCommand();
            SQLCmd.CommandText = sql;

            SQLCmd.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter { ParameterName = "@username", Value = username, SqlDbType = SqlDbType.NVarChar });

            DbDataReader SQLdr = SQLCmd.ExecuteReader();
            // HasRows is captured before the reader is closed, because after closing it can no
            // longer be read.
            var result = SQLdr.HasRows;
            SQLdr.Close();

            return result;
        }
    }
}
