/*
 * Reads a student's absence call-in-sick settings and the keywords used to register absence, each
 * from one parameterised SQL batch keyed by username. GetAbsenceCallInSickSettings runs three
 * SELECTs in one command and maps the settings row, the template messages and an
 * absence-on-template flag into one model. It passes the message table to GetTemplateMessages,
 * which picks the texts for the requested locale with an en-US fallback. GetKeyWords builds its
 * SQL from one or two SELECT blocks depending on its flags and returns every keyword found.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.SqlClient;
using ELDANOR.Data.Controllers.Extensions;
using ELDANOR.Data.Models.Absence;
using ELDANOR.Data.Models.Authentication;

namespace ELDANOR.Data.Controllers.Absence
{
    public static class CallInSick
    {
        public static Models.Absence.AbsenceCallInSickSettings? GetAbsenceCallInSickSettings(DbConnection conn, string username, int lcid)
        {
            SqlHandler.InjectProtect(ref username);
            var command = conn.CreateCommand();
            // The batch yields three result sets that are read by position below: [0] the first
            // settings row for the student's template, [1] all template messages for that template
            // ordered by Priority then ID, and [2] one bit that is 1 only when a student with
            // UserTypes_ID 1 has a template with an Absence_ID.
            var query = @"
declare @templateId int = (select top 1 TemplateNumber from Students where StudieNr = @username);

Select top 1
	AbsenceSettings.ID, 
	AbsenceSettings.Description, 
	Keyword as RegisterAbsenceKeyword,
	SickKeyword as RegisterSickKeyword,
	AbsenceSettings.IgnoreMessagesStart, 
	IgnoreMessagesEnd, 
	RequireReasonOnReportAbsence, 
	OnlyTouchCurrentAndFuture, 
	AllowAllDayRegistration
from AbsenceSettings
Join ConfigurationTable On ConfigurationTable.Absence_ID = AbsenceSettings.ID
where
ConfigurationTable.Number = @templateId
And Absence_ID Is not Null;


Select Text, LCID
From Absence_TemplateMessages
Join Absence_TemplateSettings On Absence_TemplateSettings.ID = Absence_TemplateMessages.Absence_TemplateSettings_ID
Join ConfigurationTable On ConfigurationTable.Absence_TemplateSettings_ID = Absence_TemplateSettings.ID
Where ConfigurationTable.Number = @templateId
Order By Absence_TemplateMessages.Priority, Absence_TemplateMessages.ID


Select Convert(bit, IsNull((Select Top 1 1 Absence_ID
From Students
Join ConfigurationTable On (Students.TemplateNumber = ConfigurationTable.Number) And (Absence_ID Is Not Null)
Where
(UserTypes_ID = 1)
And (StudieNr = @username)
), 0)) As Absence
";
            command.Parameters.Add(new SqlParameter { ParameterName = "@username", Value = username, SqlDbType = SqlDbType.NVarChar });
            command.CommandText = query;

            var dataSet = SqlHandler.FillDataSet(command);

            var result = new Models.Absence.AbsenceCallInSickSettings();

            // With no settings row a fresh default model is returned, so callers get an empty
            // object rather than null even though the return type allows null.
            if (dataSet.Tables[0].Rows.Count > 0)
            {
                var row = dataSet.Tables[0].Rows[0];
                result.AbsenceSettingsId = (int)row["ID"];
                result.Description = row["Description"].ToString();
                result.IgnoreMessageStart = row["IgnoreMessagesStart"].ToString();
                result.IgnoreMessageEnd = row["IgnoreMessagesEnd"].ToString();
                result.RequireReasonOnReportAbsence = (bool)row["RequireReasonOnReportAbsence"];
                result.OnlyTouchCurrentAndFuture = (bool)row["OnlyTouchCurrentAndFuture"];
                result.AllowAllDayRegistration = (bool)row["AllowAllDayRegistration"];
                // A null keyword column gives an empty string from ToString, so each of these
                // flags is true only when its keyword has text.
                result.RegisterSick = !string.IsNullOrEmpty(row["RegisterSickKeyword"].ToString());
                result.RegisterAbsence = !string.IsNullOrEmpty(row["RegisterAbsenceKeyword"].ToString());
                // The third result set always has exactly one row because IsNull turns a missing
                // match into 0.
                result.AbsenceOnTemplate = (bool)dataSet.Tables[2].Rows[0]["Absence"];
                var templates = GetTemplateMessages(dataSet.Tables[1], lcid);
                result.Templates = templates;
            }
            else
            {
                return new Models.Absence.AbsenceCallInSickSettings();
            }

            return result;
        }

        /// <summary>
        /// Returns the texts whose LCID equals the requested one, keeping the SQL order; if none
        /// match it returns the en-US ones, and if there are none of those either it returns null.
        /// </summary>
        private static List<AbsenceTemplateMessage> GetTemplateMessages(DataTable templateTable, int lcid)
        {
            var data = new List<Tuple<string, int>>();
            foreach (DataRow row in templateTable.Rows)
            {
                data.Add(Tuple.Create<string, int>((string)row["Text"], (int)row["LCID"]));
            }

            var matchingTemplates = data.Where(row => row.Item2 == lcid).ToArray();
            if (matchingTemplates.Any())
            {
                return matchingTemplates.Select(row => new AbsenceTemplateMessage { Text = row.Item1 }).ToList();
            }

            var defaultCulture = new System.Globalization.CultureInfo("en-US");

            var defaultTemplates = data.Where(row => row.Item2 == defaultCulture.LCID).ToArray();
            if (defaultTemplates.Any())
            {
                return defaultTemplates.Select(row => new AbsenceTemplateMessage { Text = row.Item1 }).ToList();
            }

            return null;
        }


        public static List<string> GetKeyWords(DbConnection localSqlConnection, string username, string domain, bool school, bool elevplan)
        {
            var keyWords = new List<string>();
            // With neither flag set there is nothing to query, so an empty list is returned
            // without touching the database.
            if (!school && !elevplan)
                return keyWords;

            SqlHandler.InjectProtect(ref username);

            var command = localSqlConnection.CreateCommand();
            var query = "";
            if (school)
            {
                query += @"
Select Distinct AbsenceSettings.KeyWord As KeyWord
From Students
Join ConfigurationTable On (Students.TemplateNumber = ConfigurationTable.Number)
Join AbsenceSettings On (AbsenceSettings.ID = ConfigurationTable.Absence_ID)
Where
UserTypes_ID = 1
And (StudieNr = @username)
";
            }

            if (elevplan)
            {
                // When both blocks are present, UNION merges them and also drops a keyword that
                // appears in both.
                if (school)
                {
                    query += @"
Union
";
                }

                query += @"
Select Distinct ElevPlanKeyWord As KeyWord
From Students
Join ConfigurationTable On (Students.TemplateNumber = ConfigurationTable.Number) 
Join UNICAccountSettings On (UNICAccountSettings.ID = ConfigurationTable.UNICAccountSettings_ID) 
Where 
(StudieNr = @username)";
            }

            command.Parameters.Add(new SqlParameter { ParameterName = "@username", Value = username, SqlDbType = SqlDbType.NVarChar });
            command.Parameters.Add(new SqlParameter { ParameterName = "@domain", Value = domain, SqlDbType = SqlDbType.NVarChar });
            command.CommandText = query;

            var dataTable = SqlHandler.FillDataSet(command).Tables[0];
            // A null keyword ends up in the list as an empty string.
            keyWords.AddRange(dataTable.Rows.Cast<DataRow>().Select(dataRow => dataRow["KeyWord"].ToString()));

            return keyWords;
        }
    }
}
