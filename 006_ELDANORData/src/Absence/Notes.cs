/*
 * Creates an absence note for each timetable item in the command, with one SQL call per item run
 * one after another on the same connection. An item whose real start time is unset
 * (DateTime.MinValue) first gets it from SkemaBrikkerNewEntries, and the value found is written
 * back onto the caller's item. The note date sent to the CreateAbsenceNote script is the date part
 * of that start time. Owner, message, creation time and SliId are the same for every item.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using ELDANOR.Data.Models.Absence;

namespace ELDANOR.Data.Controllers.Absence
{
    public class Notes
    {
        public static async Task Create(DbConnection conn, CreateNoteCommand createNoteCommand)
        {
            foreach (var item in createNoteCommand.TimetableItems)
            {
                if (item.TimeTableRealStartDateTime == DateTime.MinValue)
                {
                    var getRealStartDateTimeCommand = conn.CreateCommand();
                    getRealStartDateTimeCommand.CommandText = @"
select top 1 RealStartDateTime 
from SkemaBrikkerNewEntries 
where SkemaBegivenhed_ID = @timetableId
And SkemaBrikkerAdminServers_ID = @adminServerId
";
                    getRealStartDateTimeCommand.Parameters.Add(new SqlParameter { ParameterName = "@timetableId", Value = item.TimetableId, SqlDbType = SqlDbType.NVarChar });
                    getRealStartDateTimeCommand.Parameters.Add(new SqlParameter { ParameterName = "@adminServerId", Value = item.AdminServerId, SqlDbType = SqlDbType.Int });

                    // The value is taken from the first row, and the reader is closed before the
                    // insert command below runs on the same connection.
                    var reader = await getRealStartDateTimeCommand.ExecuteReaderAsync();
                    reader.Read();
                    item.TimeTableRealStartDateTime = (DateTime)reader["RealStartDateTime"];
                    reader.Close();
                }

                // The SQL text is loaded by name through Helper and receives the same eight
                // parameters for every item.
                var query = Helper.LoadResourceAsString("Absence.CreateAbsenceNote.sql");

                var command = conn.CreateCommand();
                command.CommandText = query;
                command.Parameters.Add(new SqlParameter { ParameterName = "@noteOwner", Value = createNoteCommand.Note.NoteOwner, SqlDbType = SqlDbType.NVarChar });
                command.Parameters.Add(new SqlParameter { ParameterName = "@noteOwnerDomain", Value = createNoteCommand.Note.NoteOwnerDomain, SqlDbType = SqlDbType.NVarChar });
                command.Parameters.Add(new SqlParameter { ParameterName = "@sliId", Value = createNoteCommand.SliId, SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter { ParameterName = "@noteMessage", Value = createNoteCommand.Note.NoteMessage, SqlDbType = SqlDbType.NVarChar });
                // Only the calendar date of the start time is kept, so a lesson starting at 10:15
                // is stored with the time 00:00.
                command.Parameters.Add(new SqlParameter { ParameterName = "@notedate", Value = item.TimeTableRealStartDateTime.Date, SqlDbType = SqlDbType.DateTime });
                command.Parameters.Add(new SqlParameter { ParameterName = "@createtime", Value = createNoteCommand.Note.NoteCreateTime, SqlDbType = SqlDbType.DateTime });
                command.Parameters.Add(new SqlParameter { ParameterName = "@timetableId", Value = item.TimetableId, SqlDbType = SqlDbType.NVarChar });
                command.Parameters.Add(new SqlParameter { ParameterName = "@adminServerId", Value = item.AdminServerId, SqlDbType = SqlDbType.Int });
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
