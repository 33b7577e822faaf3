/*
 * Reads and writes absence registrations through a caller-supplied DbConnection, using SQL Server
 * parameters. GetAbsenceUsersForTimetableId loads the participants of one timetable block and
 * folds the flat joined rows into one AbsenceItem per student. It reads from the live or the stat
 * register depending on the block's real start date from GetRealStartDate. UpdateUsersAbsence
 * writes each participant's status, mirrors it into the stat tables for past blocks, logs it, and
 * then clears the block's verified flag; SetVerified later sets that flag again and records the
 * view. The QR check-in and check-out methods add a card log row and then run a stored procedure
 * that recomputes presence. No method here opens or closes the connection.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using TimeTableDLL;
using ELDANOR.Common;
using ELDANOR.Common.Absence;
using static ELDANOR.Common.App;
using ELDANOR.Common.Log;
using ELDANOR.Data.Utilities.Database;
using ELDANOR.Data.Controllers;
using ELDANOR.Data.Controllers.Absence.Generators;
using ELDANOR.Data.Controllers.Absence.Telephone;
using ELDANOR.Data.Models;
using ELDANOR.Data.Models.Absence;
using ELDANOR.Data.Models.Helpers;
using ELDANOR.Data.Utilities;
using ELDANOR.Data.Models.Activity;
using ELDANOR.Data.Utilities.Cs;

namespace ELDANOR.Data.Controllers.Absence
{
    /// <summary>
    /// Holds no fields, so calls share nothing except the database they write to.
    /// </summary>
    public static class Registration
    {
        /// <summary>
        /// Builds one AbsenceItem per run of rows with the same SLI_ID_Student, so rows for one
        /// student must be adjacent in the result set. If they are not, the same student gets a
        /// second item.
        /// </summary>
        public static async Task<List<AbsenceItem>> GetAbsenceUsersForTimetableId(DbConnection conn, string timeTableBlockId, int timeTableAdminServerId)
        {
            var sql = Helper.LoadResourceAsString("Absence.GetAbsenceUsersForTimetableId.sql");

            DbCommand SQLCmd = conn.CreateCommand();
            SQLCmd.CommandText = sql;

            // Tjek om registreringerne skal gemmes i real-tabellen eller i stat-tabellen
            DateTime startDate;
            // When the block started before today, the query is pointed at the stat table by text
            // replacement. For example, a RealStartDate of yesterday reads Absence_Stat_Register,
            // while today or a future date keeps Absence_Register. String.Replace is
            // case-sensitive, so only that exact spelling in the resource SQL is swapped.
            startDate = await GetRealStartDate(conn, timeTableBlockId, timeTableAdminServerId);
            if (startDate.Date < DateTime.Now.Date) SQLCmd.CommandText = SQLCmd.CommandText.Replace("Absence_Register", "Absence_Stat_Register");

            SQLCmd.Parameters.Add(new SqlParameter { ParameterName = "@adminserverId", Value = timeTableAdminServerId, SqlDbType = SqlDbType.Int });
            SQLCmd.Parameters.Add(new SqlParameter { ParameterName = "@timetableId", Value = timeTableBlockId, SqlDbType = SqlDbType.NVarChar });

            DataSet dataSet = SqlHandler.FillDataSet(SQLCmd);

            var absenceItems = new List<AbsenceItem>();
            // These trackers hold the previous row's values. A note, SMS or notice is added only
            // when its text differs from the previous row's, so text repeated in consecutive rows
            // by the joins is kept once. They reset to empty whenever a new student starts.
            string userPrev = "";
            string notePrev = "";
            string smsPrev = "";
            string adminAbsentNoticePrev = "";
            AbsenceItem item = null;
            foreach (DataRow dr in dataSet.Tables[0].Rows)
            {
                if (dr["SLI_ID_Student"].ToString() != userPrev)
                {
                    // The direct casts need a non-null status that unboxes to the enum's
                    // underlying int, and a non-null AllowChange bit. A NULL in either column
                    // throws InvalidCastException.
                    item = new AbsenceItem(dr["SLI_ID"].ToString(), dr["toolate"].ToString(), (AbsenceCodes)dr["status"], (bool)dr["AllowChange"])
                    {
                        UserName = dr["SLI_ID_Student"].ToString(),
                        FirstName = dr["GivenName"].ToString(),
                        LastName = dr["SurName"].ToString(),
                        TextMessages = new List<AbsenceSms>(),
                        Notes = new List<AbsenceNote>(),
                        AdminAbsentNotices = new List<AdminAbsentNotice>(),
                        AbsenceReason = dr["StudentReason"].ToString()
                    };
                    absenceItems.Add(item);
                    userPrev = dr["SLI_ID_Student"].ToString();
                    notePrev = "";
                    smsPrev = "";
                    adminAbsentNoticePrev = "";
                }
                // A NULL note column turns into "" through ToString, so rows with no note are
                // skipped here. A present note needs non-null note_date, note_time and note_type,
                // or the casts throw.
                if (dr["note"].ToString() != notePrev && dr["note"].ToString() != "")
                {
                    AbsenceNote note = new AbsenceNote()
                    {
                        NoteMessage = dr["note"].ToString(),
                        NoteDate = (DateTime)dr["note_date"],
                        NoteCreateTime = (DateTime)dr["note_time"],
                        NoteType = (int)dr["note_type"],
                        NoteOwner = dr["owner"].ToString(),
                        NoteOwnerDomain = dr["ownerdomain"].ToString()
                    };
                    // item is null only if the first row's SLI_ID_Student is itself "", because
                    // that matches the initial userPrev. In that case these child entries are
                    // dropped.
                    item?.Notes.Add(note);
                    notePrev = dr["note"].ToString();
                }
                if (dr["sms"].ToString() != smsPrev && dr["sms"].ToString() != "")
                {
                    AbsenceSms sms = new AbsenceSms()
                    {
                        SmsKeyword = dr["sms_keyword"].ToString(),
                        SmsMessage = dr["sms"].ToString(),
                        SmsReceiveTimestamp = (DateTime)dr["sms_receivetimestamp"],
                        SmsValidTimestamp = (DateTime)dr["sms_validtimestamp"]
                    };
                    item?.TextMessages.Add(sms);
                    smsPrev = dr["sms"].ToString();
                }
                // An adminAbsentNotice is created only when its message changes and is non-empty.
                // Its ID must then be a non-null int.
                if (dr["Absence_AdminAbsentNotices_Message"].ToString() != adminAbsentNoticePrev && dr["Absence_AdminAbsentNotices_Message"].ToString() != "")
                {
                    AdminAbsentNotice adminAbsentNotice = new AdminAbsentNotice()
                    {
                        Message = dr["Absence_AdminAbsentNotices_Message"].ToString(),
                        ID = (int)dr["Absence_AdminAbsentNotices_ID"]
                    };
                    item?.AdminAbsentNotices.Add(adminAbsentNotice);
                    adminAbsentNoticePrev = dr["Absence_AdminAbsentNotices_Message"].ToString();
                }
            }
            return absenceItems;
        }

        /// <summary>
        /// Fills in a registration window the caller left open, then delegates to
        /// Timetable.GetRealTimetable. The missing bounds are written back into the caller's
        /// controlOptions object. For example, DaysBack = 3 and no forward value gives a window
        /// from midnight three days ago to midnight today.
        /// </summary>
        public static async Task<List<TimetableItem>> GetAbsenceTimetable(DbConnection conn, ControlOptions controlOptions, string username, List<UserTypes> UserTypes, TimeTableDLL.TimeTableDLL timeTableDll, LanguageTypes language)
        {
            // Escapes username in place before it is used in later queries.
            SqlHandler.InjectProtect(ref username);

            // These timetable options are fixed here and do not come from controlOptions.
            var conOpt = new TimeTableDLL.ControlOptions { Absence_Verified = true, UseAbsence_TimeTable = true };

            if (controlOptions.DaysBackRegistration == null)
            {
                // Throws UnauthorizedAccessException when the lookup returns no row for the user.
                controlOptions.DaysBackRegistration = await GetDaysBackRegistration(conn, username);
            }

            if (controlOptions.DaysForwardRegistration == null)
            {
                controlOptions.DaysForwardRegistration = 0;
            }

            var ctrlWrapper = new Timetable.ControlOptionsWrapper
            {
                TimeTableDll = timeTableDll,
                ControlsOptions = conOpt,
                RecordTypes = UserTypes,
                Language = language,
                StartDateTime = DateTime.Now.Date.AddDays(-1 * controlOptions.DaysBackRegistration.Value),
                EndDateTime = DateTime.Now.Date.AddDays(controlOptions.DaysForwardRegistration.Value)
            };

            return await Timetable.GetRealTimetable(conn, username, ctrlWrapper, getAbsenceData: true);
        }

        /// <summary>
        /// Returns today's date when the block has no entry, so GetAbsenceUsersForTimetableId then
        /// reads the live register.
        /// </summary>
        private static async Task<DateTime> GetRealStartDate(DbConnection conn, string timeTableBlockId, int timeTableAdminServerId)
        {
            DbCommand SQLCmd = conn.CreateCommand();
            SQLCmd.CommandText = "\r\n" +
                                    "Select Top 1 RealStartDate \r\n" +
                                    "From Absence_TimeTableNewEntries\r\n" +
                                    "Where\r\n" +
                                    "(SkemaBrikkerAdminServers_ID = @timeTableAdminServerId)\r\n" +
                                    "And (SkemaBegivenhed_ID = '' + @timeTableBlockId + '')\r\n";

            SQLCmd.Parameters.Add(new SqlParameter { ParameterName = "@timeTableAdminServerId", Value = timeTableAdminServerId, SqlDbType = SqlDbType.Int });
            SQLCmd.Parameters.Add(new SqlParameter { ParameterName = "@timeTableBlockId", Value = timeTableBlockId, SqlDbType = SqlDbType.NVarChar });

            var dr = await SQLCmd.ExecuteReaderAsync();
            // Top 1 has no ORDER BY, so with several matching rows any one of them may be used. A
            // NULL RealStartDate makes the cast throw.
            var date = dr.Read() ? (DateTime)dr["RealStartDate"] : DateTime.Now.Date;
            dr.Close();
            return date;
        }

        /// <summary>
        /// Each participant is written by its own command, and each block then gets its verified
        /// reset. An exception partway stops the loop, with earlier participants and blocks already
        /// written.
        /// </summary>
        public static async Task UpdateUsersAbsence(DbConnection conn, string username, List<TimetableBlock> list)
        {
            bool write2StatTables = false;
            foreach (TimetableBlock block in list)
            {
                // This is recomputed for every block, so one call can mix blocks written only to
                // the live tables with blocks also written to the stat tables.
                write2StatTables = block.TimeTableBlockRealDate.Date < DateTime.Now.Date;
                DbCommand SQLCmd;
                foreach (AbsenceRegistration participant in block.AbsenceRegistrations)
                {
                    // A fresh command is created for each participant because the parameters are
                    // added to it rather than reused.
                    SQLCmd = conn.CreateCommand();
                    // Uses an update-then-insert upsert: @@ROWCOUNT refers to the UPDATE just
                    // before it, so the INSERT runs only when no register row matched. Only the
                    // INSERT sets send_sms; the UPDATE leaves it unchanged.
                    SQLCmd.CommandText = @"
Declare @UserDomain NvarChar(100) = (Select Top 1 UserDomain From Students Where (Studienr = @username))

UPDATE absence_register 
SET owner = @username, 
    ownerdomain = @UserDomain,
    SLI_ID = @participantSliId, 
    SkemaBegivenhed_ID = @timeTableId, 
    SkemaBrikkerAdminServers_ID = @timeTableAdminServerId, 
    status = @participantAbsenceStatus, 
    export2adminsys = 1, 
    autoregister = 0, 
    timestamp = GetDate(), 
    TooLate = @tooLate
WHERE 
    SkemaBegivenhed_ID = @timeTableId
    And SkemaBrikkerAdminServers_ID = @timeTableAdminServerId 
    And SLI_ID = @participantSliId 

IF @@ROWCOUNT = 0
    INSERT INTO absence_register (owner, ownerdomain, SLI_ID, SkemaBegivenhed_ID, SkemaBrikkerAdminServers_ID, status, send_sms, TooLate) 
    VALUES (@username, @UserDomain, @participantSliId, @timeTableId, @timeTableAdminServerId, @participantAbsenceStatus, 'True', @tooLate)

UPDATE Absence_TimeTable_Students set TooLate = @tooLate
WHERE
    (SkemaBegivenhed_ID = @timeTableId)
    And (SkemaBrikkerAdminServers_ID = @timeTableAdminServerId)
    And (SLI_ID = @participantSliId)
";
                    // For blocks dated before today, the same upsert and the TooLate update are
                    // repeated against the stat tables.
                    if (write2StatTables)
                    {
                        SQLCmd.CommandText += @"
UPDATE absence_stat_register SET 
    owner = @username, 
    ownerdomain = @UserDomain,
    SLI_ID = @participantSliId, 
    SkemaBegivenhed_ID = @timeTableId, 
    SkemaBrikkerAdminServers_ID = @timeTableAdminServerId, 
    status = @participantAbsenceStatus, 
    export2adminsys = 1, 
    autoregister = 0, 
    timestamp = GetDate(), 
    TooLate = @tooLate
WHERE 
    SkemaBegivenhed_ID = @timeTableId
    And SkemaBrikkerAdminServers_ID = @timeTableAdminServerId 
    And SLI_ID = @participantSliId

IF @@ROWCOUNT=0 
    INSERT INTO absence_stat_register (owner, ownerdomain, SLI_ID, SkemaBegivenhed_ID, SkemaBrikkerAdminServers_ID, status, send_sms, TooLate) 
    VALUES (@username, @UserDomain, @participantSliId, @timeTableId, @timeTableAdminServerId , @participantAbsenceStatus, 'True', @tooLate)

UPDATE Absence_Stat_TimeTable_Students set TooLate = @tooLate
WHERE
    (SkemaBegivenhed_ID = @timeTableId)
    And (SkemaBrikkerAdminServers_ID = @timeTableAdminServerId)
    And (SLI_ID = @participantSliId)
";
                    }
                    // A log row is appended on every call, even when the status did not change.
                    SQLCmd.CommandText += @"   
INSERT INTO absence_log (owner, ownerdomain, SLI_ID, action, SkemaBegivenhed_ID, SkemaBrikkerAdminServers_ID)
VALUES (@username, @UserDomain, @participantSliId, @participantAbsenceStatus, @timeTableId, @timeTableAdminServerId)
";
                    SQLCmd.Parameters.Add(new SqlParameter { ParameterName = "@username", Value = username, SqlDbType = SqlDbType.NVarChar });
                    SQLCmd.Parameters.Add(new SqlParameter { ParameterName = "@timeTableId", Value = block.TimeTableID, SqlDbType = SqlDbType.NVarChar });
                    SQLCmd.Parameters.Add(new SqlParameter { ParameterName = "@timeTableAdminServerId", Value = block.AdminServerID, SqlDbType = SqlDbType.Int });
                    SQLCmd.Parameters.Add(new SqlParameter { ParameterName = "@participantSliId", Value = participant.SLI_ID, SqlDbType = SqlDbType.Int });
                    SQLCmd.Parameters.Add(new SqlParameter { ParameterName = "@participantAbsenceStatus", Value = participant.Status, SqlDbType = SqlDbType.Int });
                    SQLCmd.Parameters.Add(new SqlParameter { ParameterName = "@tooLate", Value = participant.TooLate, SqlDbType = SqlDbType.Int });
                    await SQLCmd.ExecuteNonQueryAsync();
                }
                // After any change to a block, its verified flag is cleared in the new-entries
                // table so the block needs verifying again. Only rows currently verified are
                // touched.
                SQLCmd = conn.CreateCommand();
                SQLCmd.CommandText = @"
Update Absence_TimeTableNewEntries set verified = 'False'
Where 
    SkemaBegivenhed_ID = @timeTableId
    And SkemaBrikkerAdminServers_ID = @timeTableAdminServerId
    And verified = 1
";
                // The stat copy of the new-entries row is cleared only for past blocks, matching
                // the writes above.
                if (write2StatTables)
                {
                    SQLCmd.CommandText += @"
Update Absence_Stat_TimeTableNewEntries set verified = 'False'
Where
    SkemaBegivenhed_ID = @timeTableId
    And SkemaBrikkerAdminServers_ID = @timeTableAdminServerId
    And verified = 1
";
                }
                SQLCmd.Parameters.Add(new SqlParameter { ParameterName = "@timeTableId", Value = block.TimeTableID, SqlDbType = SqlDbType.NVarChar });
                SQLCmd.Parameters.Add(new SqlParameter { ParameterName = "@timeTableAdminServerId", Value = block.AdminServerID, SqlDbType = SqlDbType.Int });
                await SQLCmd.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Records the user's view with the given verified value and sets the same value on the
        /// block's new-entries rows. Unlike UpdateUsersAbsence, it updates both the live and the
        /// stat tables whatever the block's date.
        /// </summary>
        public static async Task SetVerified(DbConnection conn, string username, TimetableItem item)
        {
            DbCommand SQLCmd = conn.CreateCommand();
            // @GetDate is the database's UTC time shifted by the offset string from
            // DateTimeHelper, so both view timestamps use that offset. The verified <> @verified
            // conditions skip rows that already hold the value.
            SQLCmd.CommandText = @"
Declare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), '" + DateTimeHelper.GetTimeZoneOffsetAsString() + @"')

Declare @UserDomain NvarChar(100) = (Select Top 1 UserDomain From Students Where (Studienr = @username))

UPDATE Absence_Viewlog SET verified = @verified
Where
viewed_by = @username
And viewed_domain = @UserDomain
And SkemaBegivenhed_ID = @timetableId
AND SkemaBrikkerAdminServers_ID = @adminId

IF @@ROWCOUNT = 0
    INSERT INTO Absence_Viewlog(viewed_by, viewed_domain, SkemaBegivenhed_ID, SkemaBrikkerAdminServers_ID, verified, first_viewed, last_viewed)
    VALUES (@username, @UserDomain, @timetableId, @adminId, @verified, @GetDate, @GetDate)
                                
UPDATE Absence_TimeTableNewEntries SET verified = @verified
Where
verified <> @verified
And SkemaBegivenhed_ID = @timetableId
AND SkemaBrikkerAdminServers_ID = @adminId
                                
UPDATE Absence_Stat_TimeTableNewEntries SET verified = @verified
Where
verified <> @verified
And SkemaBegivenhed_ID = @timetableId
AND SkemaBrikkerAdminServers_ID = @adminId
";

            SQLCmd.Parameters.Add(new SqlParameter { ParameterName = "@username", Value = username, SqlDbType = SqlDbType.NVarChar });
            SQLCmd.Parameters.Add(new SqlParameter { ParameterName = "@verified", Value = item.Verified, SqlDbType = SqlDbType.Bit });
            SQLCmd.Parameters.Add(new SqlParameter { ParameterName = "@timetableId", Value = item.TimetableId, SqlDbType = SqlDbType.NVarChar });
            SQLCmd.Parameters.Add(new SqlParameter { ParameterName = "@adminId", Value = item.AdminServerId, SqlDbType = SqlDbType.Int });

            await SQLCmd.ExecuteNonQueryAsync();
        }

        public static string AbsenceViewLog(string UserName, string SkemaID, int SkemaAdminID)
        {
            var safeUserName = UserName?.Replace("'", "''");
            var safeSkemaID = SkemaID?.Replace("'", "''");
            // Updates last_viewed when a matching row exists; otherwise @@ROWCOUNT is 0 and a row
            // is inserted with both first_viewed and last_viewed set to @GetDate.
            return "\r\nUPDATE absence_viewlog SET last_viewed = @GetDate\r\nWHERE viewed_by = '" + safeUserName + "' AND viewed_domain = @UserDomain AND SkemaBegivenhed_ID = '" + safeSkemaID + "' and SkemaBrikkerAdminServers_ID = " + SkemaAdminID + "" +
                   "\r\nIf @@ROWCOUNT = 0" +
                   "\r\n    INSERT INTO absence_viewlog(viewed_by, viewed_domain, SkemaBegivenhed_ID, SkemaBrikkerAdminServers_ID, first_viewed, last_viewed)" +
                   "\r\n    VALUES('" + safeUserName + "', @UserDomain, '" + safeSkemaID + "', " + SkemaAdminID + ", @GetDate, @GetDate)";
        }

        public static async Task AbsenceViewLogExecuteSql(DbConnection localSqlConnection, string UserName, string SkemaID, int SkemaAdminID)
        {
            DbCommand command = localSqlConnection.CreateCommand();
            // Prepends the two declarations that the AbsenceViewLog fragment depends on. @username
            // is used only for the domain lookup; the name in the fragment is embedded as a
            // literal.
            command.CommandText = "\r\nDeclare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), '" + DateTimeHelper.GetTimeZoneOffsetAsString() + "')\r\nDeclare @UserDomain NvarChar(100) = (Select Top 1 UserDomain From Students Where (Studienr = @username))" +
                                  "\r\n" + Registration.AbsenceViewLog(UserName, SkemaID, SkemaAdminID) + "\r\n";
            // A null UserName is sent as "", so the Students lookup finds no row and @UserDomain
            // stays NULL.
            command.Parameters.Add(new SqlParameter { ParameterName = "@username", Value = UserName ?? "", SqlDbType = SqlDbType.NVarChar });
            await command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Reads the DaysBack value from the first row the resource query returns. No row means
        /// UnauthorizedAccessException, while a row with NULL DaysBack gives 0.
        /// </summary>
        private static async Task<int> GetDaysBackRegistration(DbConnection conn, string username)
        {
            var sql = Helper.LoadResourceAsString("Absence.GetDaysBackRegistration.sql");

            DbCommand SQLCmd = conn.CreateCommand();
            SQLCmd.CommandText = sql;
            SQLCmd.Parameters.Add(new SqlParameter { ParameterName = "@username", Value = username, SqlDbType = SqlDbType.NVarChar });

            var dr = await SQLCmd.ExecuteReaderAsync();
            if (!dr.HasRows)
            {
                dr.Close();
                throw new UnauthorizedAccessException();
            }
            dr.Read();
            var days = dr["DaysBack"] != DBNull.Value ? (int)dr["DaysBack"] : 0;
            dr.Close();
            return days;
        }

        /// <summary>
        /// These values are written to Absence_CardLog.action as ints by QrCheckInOut.
        /// </summary>
        public enum CardRegistrationStatus { CheckIn = 1, CheckOut = 2 }

        /// <summary>
        /// Clears the stored reason before logging the check-in, so the reason and the card log
        /// change in that order.
        /// </summary>
        public static async Task QrCheckIn(DbConnection conn, int sliId, DateTime? timeForCheckInOut = null)
        {
            var sqlClearReason = Helper.LoadResourceAsString("Resources.Sql.Absence.Qr.QrCheckInReasonClear.sql");
            var sqlClearReasonCmd = conn.CreateCommand();
            sqlClearReasonCmd.CommandText = sqlClearReason;
            sqlClearReasonCmd.Parameters.Add(new SqlParameter("@sliId", sliId));
            await sqlClearReasonCmd.ExecuteNonQueryAsync();
            
            await QrCheckInOut(conn, sliId, CardRegistrationStatus.CheckIn, timeForCheckInOut);
        }

        public static async Task QrCheckOut(DbConnection conn, int sliId, string absenceReason, DateTime? timeForCheckInOut = null)
        {
            // The checkout reason is stored only when it is non-empty; either way, the checkout
            // itself is logged afterwards.
            if (!String.IsNullOrEmpty(absenceReason))
            {
                var sqlAbsenceReason = Helper.LoadResourceAsString("Resources.Sql.Absence.Qr.QrCheckOutAbsenceReason.sql");
                var sqlAbsenceReasonCmd = conn.CreateCommand();
                sqlAbsenceReasonCmd.CommandText = sqlAbsenceReason;
                sqlAbsenceReasonCmd.Parameters.Add(new SqlParameter("@sliId", sliId));
                sqlAbsenceReasonCmd.Parameters.Add(new SqlParameter("@reason", absenceReason));
                await sqlAbsenceReasonCmd.ExecuteNonQueryAsync();
            }
            
            await QrCheckInOut(conn, sliId, CardRegistrationStatus.CheckOut, timeForCheckInOut);
        }

        /// <summary>
        /// Adds one card log row tied to the first settings row with SystemType 3. It then runs
        /// SP_Absence_UpdateCurrentPresenceCard for the same SLI_ID, so the recomputation sees the
        /// new row. timestamp holds the event time, and create_timestamp holds the database's
        /// offset-adjusted current time.
        /// </summary>
        private static async Task QrCheckInOut(DbConnection conn, int sliId, CardRegistrationStatus status, DateTime? timeForCheckInOut = null)
        {
            var sql = @"
Declare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), '" + DateTimeHelper.GetTimeZoneOffsetAsString() + @"')

INSERT INTO Absence_CardLog (Absence_CardServersSettings_ID, SLI_ID, action, timestamp, create_timestamp)
VALUES ((Select Top 1 ID from Absence_CardServersSettings Where SystemType = 3), @sliId, @status, @timeForCheckInOut, @GetDate)
";
            var sqlCmd = conn.CreateCommand();
            sqlCmd.CommandText = sql;
            sqlCmd.Parameters.Add(new SqlParameter("@sliId", sliId));
            sqlCmd.Parameters.Add(new SqlParameter("@status", (int)status));
            // When no time is given, the application server's local clock is used, so timestamp is
            // never NULL here.
            sqlCmd.Parameters.Add(new SqlParameter("@timeForCheckInOut", (timeForCheckInOut == null) ? DateTime.Now : timeForCheckInOut));

            // The presence procedure runs only if this insert succeeds, since an exception stops
            // the method first.
            await sqlCmd.ExecuteNonQueryAsync();
            //update presence calc
            var updatePresenceCommand = conn.CreateCommand();
            updatePresenceCommand.CommandText = "SP_Absence_UpdateCurrentPresenceCard";
            updatePresenceCommand.CommandType = CommandType.StoredProcedure;
            updatePresenceCommand.Parameters.Add(new SqlParameter("@SLI_ID", sliId));
            await updatePresenceCommand.ExecuteNonQueryAsync();
        }
    }
}
