/*
 * Runs an embedded SQL script that returns per-student, per-day attendance rows for one search
 * object within a date range. The parameters are bound and executed through
 * SqlHandler.ReadToModelList, and ReaderRowToDay maps each returned row to a ContinuousDay.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ELDANOR.Data.Models.Absence;

namespace ELDANOR.Data.Controllers.Absence.Generators
{
    public class ContinuousDaysGenerator
    {
        public static List<ContinuousDay> GenerateActivityContinuousDays(DbConnection connection, string searchObject, DateTime startDate, DateTime endDate, bool activeOnly, bool? onlyCourseActivityActive = false)
        {
            var sql = Helper.LoadResourceAsString(@"Resources.Sql.Absence.Activity.ActivityContinuousDays.sql");
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("searchObject", searchObject),
                new SqlParameter("activeOnly", activeOnly),
                new SqlParameter("startDate", startDate),
                new SqlParameter { DbType = DbType.DateTime2, ParameterName = "endDate", Value = endDate.Date.AddDays(1).AddMilliseconds(-1) },
                new SqlParameter("onlyCourseActivityActive", onlyCourseActivityActive),
            };

            return SqlHandler.ReadToModelList(connection, sql, parameters, ReaderRowToDay);
        }

        /// <summary>
        /// Each direct cast needs its column present, non-null and of the exact CLR type; a DBNull
        /// or a differently typed column makes the cast throw InvalidCastException.
        /// </summary>
        private static ContinuousDay ReaderRowToDay(DataRow row)
        {
            return new ContinuousDay
            {
                SLI_ID = (int)row["SLI_ID"],
                StartDate = (DateTime)row["StartDate"],
                studentname = (string)row["studentname"],
                login = (string)row["login"],
                LessonsThere = (int)row["LessonsThere"],
                AvailableMinutes = (int)row["AvailableMinutes"],
                AbsMinutes = (int)row["AbsMinutes"]
            };
        }
    }
}
