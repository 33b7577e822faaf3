/*
 * Builds a user's timetable. It resolves the username to a CPR value, hands a criteria string for
 * each requested user type to TimeTableDLL, merges the results and can copy absence reasons onto
 * them. The caller's ControlOptionsWrapper supplies the DLL instance, its ControlOptions, the date
 * window and the language. GetRealTimetable and GetBodyTimetable both overwrite fields of that
 * ControlOptions before calling the DLL, so those fields reflect the most recent call. Other
 * methods read the display settings and upsert a block's comment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using TimeTableDLL;
using ELDANOR.Common;
using ELDANOR.Data.Controllers.Absence;
using ELDANOR.Data.Models;

namespace ELDANOR.Data.Controllers
{
    public static class Timetable
    {
        /// <summary>
        /// Expects WebSchemaSettings to have at least one row, and reads only the first row.
        /// </summary>
        public static async Task<TimetableSettings> GetTimetableSettings(DbConnection conn)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = "Select * From WebSchemaSettings";
            var reader = await cmd.ExecuteReaderAsync();
            reader.Read();
            var settings = new TimetableSettings();
            settings.StartWorkHour = reader["StartWorkHour"].ToString();
            settings.EndWorkHour = reader["EndWorkHour"].ToString();
            settings.SaturdayOffHour = (bool) reader["SaturdayOffHour"];
            settings.SundayOffHour = (bool) reader["SundayOffHour"];
            settings.StartupView = reader["StartupView"].ToString();
            settings.ScrollToOnHour = (bool) reader["ScrollToOnHour"];
            settings.ShowTimeOnBlocks = (bool) reader["ShowTimeOnBlocks"];
            reader.Close();
            return settings;
        }

        /// <summary>
        /// Looks up the CPR of the student whose StudieNr equals the username. It returns an empty
        /// string when no student matches, and GetRealTimetable then returns an empty list.
        /// </summary>
        private static async Task<string> FetchCprForUser(DbConnection conn, string username)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = "Select Top 1 CPR From Students Where (StudieNr = @username)";
            cmd.Parameters.Add(new SqlParameter() {ParameterName = "@username", Value = username, SqlDbType = System.Data.SqlDbType.NVarChar});


            var reader = await cmd.ExecuteReaderAsync();
            if (!reader.HasRows)
            {
                reader.Close();
                return "";
            }

            reader.Read();
            string cpr = reader["CPR"].ToString();
            reader.Close();
            return cpr;
        }
        
      
        /// <summary>
        /// StartDateTime and EndDateTime default to one month before and three months after the
        /// moment the wrapper is created.
        /// </summary>
        public class ControlOptionsWrapper
        {
            public List<UserTypes> RecordTypes;
            public DateTime StartDateTime = DateTime.Now.AddMonths(-1);
            public DateTime EndDateTime = DateTime.Now.AddMonths(3);
            public LanguageTypes Language;
            public TimeTableDLL.TimeTableDLL TimeTableDll;
            public TimeTableDLL.ControlOptions ControlsOptions;
        }
        
        /// <summary>
        /// Get the real time tables.
        /// </summary>
        public static async Task<List<TimetableItem>> GetRealTimetable(DbConnection conn, string username, ControlOptionsWrapper controlOptionsWrapper, bool getAbsenceData = true)
        {
            // Every wrapper member this method uses is checked up front. Each failure throws with
            // coarseModelErr prefixed to the message.
            if (string.IsNullOrWhiteSpace(username))
            {
                throw new Exception(ELDANORExceptionCode.coarseModelErr + "Username is null or empty");
            }
            if (controlOptionsWrapper == null)
            {
                throw new Exception(ELDANORExceptionCode.coarseModelErr + "controlOptionsWrapper is null");
            }

            if (controlOptionsWrapper.TimeTableDll == null)
            {
                throw new Exception(ELDANORExceptionCode.coarseModelErr + "TimeTableDll is null");
            }

            if (controlOptionsWrapper.ControlsOptions == null)
            {
                throw new Exception(ELDANORExceptionCode.coarseModelErr + "Options is null");
            }
            if (controlOptionsWrapper.RecordTypes == null || controlOptionsWrapper.RecordTypes.Count == 0 )
            {
                throw new Exception(ELDANORExceptionCode.coarseModelErr + "RecordTypes is empty");
            }
            


            var timetableList = new List<TimetableItem>();

            

            // An empty CPR ends the method with an empty list before TimeTableDLL is ever called.
            string cpr = await FetchCprForUser(conn, username);
            if (string.IsNullOrWhiteSpace(cpr))
            {
                return timetableList;
            }
            
            // Single quotes are doubled because the CPR is written inside a quoted SQL literal in
            // the criteria text.
            string safeCpr = cpr.Replace("'", "''");
            // The command is only used as a text buffer for the criteria and is never executed
            // here. Its CommandText is reset at the start of each loop pass.
            var cmd = conn.CreateCommand();
            foreach (var recordType in controlOptionsWrapper.RecordTypes)
            {
                // The dd-MM-yyyy HH:mm:ss format matches SQL Server's Convert style 105. The text
                // ends in "And", so the CPR condition appended below completes it.
                cmd.CommandText = "    (RealStartDateTime >= Convert(datetime,'" + controlOptionsWrapper.StartDateTime.ToString("dd-MM-yyyy HH:mm:ss") + "', 105)) And" + 
                    @"
                                        (RealEndDateTime <= Convert(datetime,'" + controlOptionsWrapper.EndDateTime.ToString("dd-MM-yyyy HH:mm:ss") + "', 105)) And ";
                ObjectTypes objectType = ObjectTypes.Teacher;
                // Employee filters on the teacher CPR and queries as Teacher. Student and every
                // other user type use the student CPR and query as Student.
                if (recordType == UserTypes.Employee)
                {
                    cmd.CommandText += @"(SkemaBrikker_Teachers.CPR = '"+ safeCpr + @"')";
                    objectType = ObjectTypes.Teacher;
                    
                }
                else if (recordType == UserTypes.Student)
                {
                    cmd.CommandText += @"(SkemaBrikker_Students.CPR = '" + safeCpr + @"')";
                    objectType = ObjectTypes.Student;
                }
                else
                {
                    cmd.CommandText += @"(SkemaBrikker_Students.CPR = '" + safeCpr + @"')";
                    objectType = ObjectTypes.Student;
                }
                // These assignments overwrite the caller's ControlOptions on every pass, so after
                // the loop it holds the last type's values.
                controlOptionsWrapper.ControlsOptions.ObjectType = objectType;
                controlOptionsWrapper.ControlsOptions.SQLCriteria = cmd.CommandText;
                controlOptionsWrapper.ControlsOptions.Language = controlOptionsWrapper.Language;
                controlOptionsWrapper.ControlsOptions.Prefix = true;
                var objectTimetableList = controlOptionsWrapper.TimeTableDll.TimeTable(controlOptionsWrapper.ControlsOptions);
                // A null result from the DLL is skipped rather than added.
                if (objectTimetableList != null)
                {
                    timetableList.AddRange(objectTimetableList);
                }                
            }
            // Only filter on distinctness if more than 1 UserType was queried for
            if (controlOptionsWrapper.RecordTypes.Count > 1)
            {
                // Distinct removes duplicates according to TimetableItem's equality. With a single
                // user type, the list is left as the DLL returned it.
                var distinctTimetableList = timetableList.Distinct();
                timetableList = distinctTimetableList.ToList();
            }
            
            // The allow-reason lookup runs even when getAbsenceData is false. Reasons are merged
            // only when both conditions are true.
            if (Absence.Settings.GetAllowReason(conn, username))
            {
                if (getAbsenceData)
                {
                    var options = new Absence.ControlOptions();

                    // Absence data is fetched with default Absence.ControlOptions, not with the
                    // wrapper's date window.
                    var absenceTable = await Statistics.GetAbsenceTimetable(conn, options, username);
                    // For each absence item that has a reason, the first timetable item with the
                    // same TimetableId takes that reason; absence items with no match are ignored.
                    // For example, an absence entry with id 7 and reason "ill" sets AbsenceReason
                    // on timetable item 7.
                    foreach (TimetableItem item in absenceTable.Where(x => !string.IsNullOrEmpty(x.AbsenceReason)).ToList())
                    {
                        var absenceItem = timetableList.FirstOrDefault(x => x.TimetableId == item.TimetableId);

                        if(absenceItem != null)
                        {
                            absenceItem.AbsenceReason = item.AbsenceReason;
                        }
                    }
                }
            }

            return timetableList.ToList();
        }
        
        /// <summary>
        /// Fetches the body text of one block, identified by admin-server ID and block ID. It does
        /// not use RecordTypes or the date window. First() throws when the DLL returns no items.
        /// </summary>
        public static string GetBodyTimetable(ControlOptionsWrapper controlOptionsWrapper, int TimetableAdminserverID, string TimeTableBlockID)
        {
            if (controlOptionsWrapper == null)
            {
                throw new Exception(ELDANORExceptionCode.coarseModelErr + "controlOptionsWrapper is null");
            }

            if (controlOptionsWrapper.TimeTableDll == null)
            {
                throw new Exception(ELDANORExceptionCode.coarseModelErr + "TimeTableDll is null");
            }

            if (controlOptionsWrapper.ControlsOptions == null)
            {
                throw new Exception(ELDANORExceptionCode.coarseModelErr + "Options is null");
            }

            // The block ID is quoted, with its single quotes doubled. The admin-server ID is an
            // int, so it is inserted without quotes.
            var sqlWhere = $@"
SkemaBrikkerNewEntries.SkemaBegivenhed_ID = '{TimeTableBlockID.Replace("'", "''")}'
And SkemaBrikkerNewEntries.SkemaBrikkerAdminServers_ID = {TimetableAdminserverID}
";
            
            controlOptionsWrapper.ControlsOptions.ObjectType = ObjectTypes.SkemaBrikkerNewEntries;
            controlOptionsWrapper.ControlsOptions.SQLCriteria = sqlWhere;
            controlOptionsWrapper.ControlsOptions.Language = controlOptionsWrapper.Language;
            controlOptionsWrapper.ControlsOptions.Prefix = true;
            return controlOptionsWrapper.TimeTableDll.TimeTable(controlOptionsWrapper.ControlsOptions).First().Body;
        }

        /// <summary>
        /// Upserts the comment of one block, keyed by admin-server ID and block ID. The existing
        /// TimeTableBlocks_AddonInfo row is updated, or a new row is inserted when none matched.
        /// </summary>
        public static async Task UpdateComment(DbConnection conn, TimetableItem item)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = @"
UPDATE TimeTableBlocks_AddonInfo
SET Comments = @commentString
WHERE SkemaBrikkerAdminServers_ID = @timeTableAdminServerId AND SkemaBegivenhed_ID = @timetableBlockId
IF @@ROWCOUNT = 0
INSERT INTO TimeTableBlocks_AddonInfo
(Comments, SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID)
VALUES
(@commentString, @timeTableAdminServerId, @timetableBlockId)
";
            // A blank or whitespace comment is stored as NULL. Any other comment has its links
            // converted by ConvertLinksToHref and is then trimmed.
            object field = string.IsNullOrWhiteSpace(item.EldanorComment) ? DBNull.Value : (object) GlobalELDANORVariables.ConvertLinksToHref(item.EldanorComment).Trim();
            cmd.Parameters.Add(new SqlParameter() {ParameterName = "@commentString", Value = field, SqlDbType = System.Data.SqlDbType.NVarChar});
            cmd.Parameters.Add(new SqlParameter() {ParameterName = "@timetableBlockId", Value = item.TimetableId, SqlDbType = System.Data.SqlDbType.NVarChar});
            cmd.Parameters.Add(new SqlParameter() {ParameterName = "@timeTableAdminServerId", Value = item.AdminServerId, SqlDbType = System.Data.SqlDbType.Int});
            await cmd.ExecuteNonQueryAsync();
        }
      
    }
}
