/*
 * Reads SMS alert data from the database. Each method loads SQL text by resource name, runs it on
 * the caller's connection through SqlHandler.FillDataSet, and maps every row of the first result
 * table to an item object. GetActiveAlerts filters by a general settings id and
 * GetSmsAlertTemplateByLocation by a location settings id, and both bind that id as an int
 * parameter. GetSmsAlertTemplates takes no parameter, and a query with no rows gives an empty
 * list.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using ELDANOR.Data.Models.Sms.Alert;

namespace ELDANOR.Data.Controllers.Sms
{
    public class SmsAlert
    {
        public static List<SmsAlertLogItem> GetActiveAlerts(DbConnection localSqlConnection, int eldanorWebGeneralSettingsId)
        {
            var sql = Helper.LoadResourceAsString("Sms.GetActiveAlerts.sql");

            var command = localSqlConnection.CreateCommand();
            command.CommandText = sql;
            // Because this adds a SqlParameter, the connection must be a SQL Server one whose
            // commands accept SqlClient parameters.
            command.Parameters.Add(new SqlParameter()
            {
                ParameterName = "@eldanorWebGeneralSettingsId",
                Value = eldanorWebGeneralSettingsId,
                SqlDbType = SqlDbType.Int
            });

            var ds = SqlHandler.FillDataSet(command);
            var result = new List<SmsAlertLogItem>();

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // ToString turns a DBNull SendFromUsername or Message into an empty string, but
                // the direct DateTime cast throws InvalidCastException if WhenSubmitted is null.
                var x = new SmsAlertLogItem()
                {
                    SendFromUsername = row["SendFromUsername"].ToString(),
                    WhenSubmitted = (System.DateTime)row["WhenSubmitted"],
                    Message = row["Message"].ToString(),
                };
                result.Add(x);
            }

            return result;
        }

        public static List<SmsAlertTemplateItem> GetSmsAlertTemplates(DbConnection localSqlConnection)
        {
            var sql = Helper.LoadResourceAsString("Sms.GetSmsAlertTemplates.sql");

            var command = localSqlConnection.CreateCommand();
            command.CommandText = sql;
            var ds = SqlHandler.FillDataSet(command);
            var result = new List<SmsAlertTemplateItem>();

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // The int casts unbox directly, so SmsTemplateId and LocationSettings_ID must come
                // back as non-null int columns.
                var x = new SmsAlertTemplateItem()
                {
                    SmsTemplateId = (int)row["SmsTemplateId"],
                    Description = row["Description"].ToString(),
                    TemplateText = row["TemplateText"].ToString(),
                    LocationSettingsId = (int)row["LocationSettings_ID"]
                };
                result.Add(x);
            }

            return result;
        }

        /// <summary>
        /// Uses the same row mapping as GetSmsAlertTemplates, restricted by the location id bound
        /// below.
        /// </summary>
        public static List<SmsAlertTemplateItem> GetSmsAlertTemplateByLocation(DbConnection localSqlConnection, int locationSettingsId)
        {
            var sql = Helper.LoadResourceAsString("Sms.GetSmsAlertTemplateByLocation.sql");

            var command = localSqlConnection.CreateCommand();
            command.CommandText = sql;
            command.Parameters.Add(new SqlParameter(){ParameterName = "@locationSettingsId", Value = locationSettingsId, SqlDbType = SqlDbType.Int});
            var ds = SqlHandler.FillDataSet(command);
            var result = new List<SmsAlertTemplateItem>();

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                var x = new SmsAlertTemplateItem()
                {
                    SmsTemplateId = (int)row["SmsTemplateId"],
                    Description = row["Description"].ToString(),
                    TemplateText = row["TemplateText"].ToString(),
                    LocationSettingsId = (int)row["LocationSettings_ID"]
                };
                result.Add(x);
            }

            return result;
        }
    }
}
