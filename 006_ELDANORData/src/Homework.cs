/*
 * Reads and edits homework attached to timetable blocks. GetHomework asks
 * Timetable.GetRealTimetable for the user's timetable over a fixed window around today and keeps
 * only the items that carry homework. UpdateHomework and DeleteHomework write or remove the
 * homework row in TimeTableBlocks_AddonInfo, keyed by admin server ID and block ID. Each write
 * method runs one command on the caller's open connection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELDANOR.Common;
using ELDANOR.Data.Models;
using Microsoft.Data.SqlClient;
using System.Data.Common;
using System.Data;

namespace ELDANOR.Data.Controllers;

public static class Homework
{
    public static async Task<List<TimetableItem>> GetHomework(DbConnection localSqlConnection, string username,
        List<UserTypes> type, TimeTableDLL.TimeTableDLL timeTableDll, LanguageTypes language)
    {
        if (string.IsNullOrEmpty(username))
        {
            // Both guards throw before any database work, with a message that starts with the
            // internal error code.
            throw new Exception(ELDANORExceptionCode.InternalDataError_Input_Is_Null_Or_Empty + "Username is null or empty");
        }

        if (timeTableDll == null)
        {
            throw new Exception(ELDANORExceptionCode.InternalDataError_Input_Is_Null_Or_Empty + "Timetable dll is null");
        }

        TimeTableDLL.ControlOptions controlOptions = new TimeTableDLL.ControlOptions()
        {
            Absence_Status = false,
        };

        // The window runs from one month before today's local date to three months after it. On
        // the 15th, for example, it covers the 15th of the previous month through the 15th three
        // months ahead. Record types and language pass through unchanged.
        var parameter = new Timetable.ControlOptionsWrapper()
        {
            TimeTableDll = timeTableDll,
            ControlsOptions = controlOptions,
            RecordTypes = type,
            Language = language,
            StartDateTime = DateTime.Now.Date.AddMonths(-1),
            EndDateTime = DateTime.Now.Date.AddMonths(3),
        };
        var list = await Timetable.GetRealTimetable(localSqlConnection, username, parameter, false);
        List<TimetableItem> returnList = new List<TimetableItem>();
        foreach (var item in list)
        {
            // An item is kept if either homework field has non-whitespace text; items with neither
            // are dropped.
            if (!string.IsNullOrWhiteSpace(item.Homework) || !string.IsNullOrWhiteSpace(item.EldanorHomework))
            {
                returnList.Add(item);
            }
        }
        return returnList;
    }

    public static async Task UpdateHomework(DbConnection localSqlConnection, TimetableItem item)
    {
        var command = localSqlConnection.CreateCommand();

        // Upsert: the UPDATE runs first, and when @@ROWCOUNT shows no row for this server and
        // block, the INSERT creates one, so each pair ends with a single homework row.
        var text = @"
UPDATE TimeTableBlocks_AddonInfo
SET HomeWork = @homeworkString
WHERE
SkemaBrikkerAdminServers_ID = @timeTableAdminServerId 
AND SkemaBegivenhed_ID = @timetableBlockId

IF @@ROWCOUNT = 0
    INSERT INTO TimeTableBlocks_AddonInfo (HomeWork, SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID)
    VALUES (@homeworkString, @timeTableAdminServerId, @timetableBlockId)
";

        command.CommandText = text;

        // The text passes through GlobalELDANORVariables.ConvertLinksToHref and is then trimmed,
        // so the stored value is the converted, trimmed form.
        command.Parameters.Add(new SqlParameter()
        {
            ParameterName = "@homeworkString",
            Value = GlobalELDANORVariables.ConvertLinksToHref(item.EldanorHomework).Trim(),
            SqlDbType = SqlDbType.NVarChar
        });

        command.Parameters.Add(new SqlParameter()
        {
            ParameterName = "@timetableBlockId",
            Value = item.TimetableId,
            SqlDbType = SqlDbType.NVarChar
        });
        command.Parameters.Add(new SqlParameter()
        {
            ParameterName = "@timeTableAdminServerId",
            Value = item.AdminServerId,
            SqlDbType = SqlDbType.Int
        });
        await command.ExecuteNonQueryAsync();
    }

    public static async Task DeleteHomework(DbConnection localSqlConnection, int TimetableAdminserverID, string TimeTableBlockID)
    {
        var command = localSqlConnection.CreateCommand();

        // Removes the whole add-on row for the block, not just its homework column; a missing row
        // changes nothing.
        var text = @"
Delete TimeTableBlocks_AddonInfo 
WHERE
SkemaBrikkerAdminServers_ID = @timeTableAdminServerId
AND SkemaBegivenhed_ID = @timetableBlockId
";

        command.CommandText = text;

        command.Parameters.Add(new SqlParameter()
        {
            ParameterName = "@timetableBlockId",
            Value = TimeTableBlockID,
            SqlDbType = SqlDbType.NVarChar
        });
        command.Parameters.Add(new SqlParameter()
        {
            ParameterName = "@timeTableAdminServerId",
            Value = TimetableAdminserverID,
            SqlDbType = SqlDbType.Int
        });
        await command.ExecuteNonQueryAsync();
    }
}
