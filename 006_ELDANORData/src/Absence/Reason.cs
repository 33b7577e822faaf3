/*
 * Saves one absence reason per timetable item for a student in a single INSERT, after the same
 * batch resolves the student's SLI ID from the username.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using ELDANOR.Data.Models;

namespace ELDANOR.Data.Controllers.Absence
{
    public static class Reason
    {
        public static async Task CreateAbsenceReason(DbConnection localSqlConnection, string username, List<TimetableItem> timetableItems)
        {
            SqlHandler.InjectProtect(ref username);
            var command = localSqlConnection.CreateCommand();
            command.Parameters.Add(new SqlParameter { ParameterName = "@username", Value = username, SqlDbType = SqlDbType.NVarChar });

            var query = @"
Declare @SLI_ID As int
Select @SLI_ID = ID From SLI Where SLI_ID_Student = @username;
insert into Absence_Students_Reason (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, SLI_ID, Reason)
values ";
            // Parameter suffix i matches tuple index j below, so both loops must walk the list in
            // the same order.
            for (var i = 0; i < timetableItems.Count; i++)
            {
                var item = timetableItems[i];
                command.Parameters.Add(new SqlParameter($"@adminServerId{i}", item.AdminServerId));
                command.Parameters.Add(new SqlParameter($"@timetableId{i}", item.TimetableId));
                command.Parameters.Add(new SqlParameter($"@absenceReason{i}", item.AbsenceReason));
            }

            // Builds one VALUES tuple per item with indexed parameter names; two items give
            // (@adminServerId0, @timetableId0, @SLI_ID, @absenceReason0), (@adminServerId1,
            // @timetableId1, @SLI_ID, @absenceReason1). At least one item is needed for the
            // statement to be complete.
            var joined = string.Join(", ", Enumerable.Range(0, timetableItems.Count).Select(j => $"(@adminServerId{j}, @timetableId{j}, @SLI_ID, @absenceReason{j})"));
            query += joined + ";";

            command.CommandText = query;
            await command.ExecuteNonQueryAsync();
        }
    }
}
