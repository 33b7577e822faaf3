/*
 * Looks up the distinct AdminSystems_ID values stored on a user's Students rows and returns them
 * as AdminSystems values. Rows with a NULL ID are left out in SQL. A null username is sent as an
 * empty string, which matches only rows with an empty StudieNr.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELDANOR.Common;

namespace UserManagement
{
    partial class UserManagement
    {
        public async Task<List<AdminSystems>> GetAdminSystems(String Username)
        {
            List<AdminSystems> AdminSystemsList = new List<AdminSystems>();

            using (var LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync())
            {
                String SelectStr = "SELECT DISTINCT AdminSystems_ID FROM Students WHERE StudieNr = @Username And AdminSystems_ID Is Not Null";

                using (var SQLCmd = new SqlCommand(SelectStr, LocalSQLDBConnection))
                {
                    SQLCmd.Parameters.AddWithValue("Username", Username ?? "");
                    SQLCmd.CommandTimeout = CommandTimeOut;

                    using (var Reader = await SQLCmd.ExecuteReaderAsync())
                    {
                        while (Reader.Read())
                        {
                            // The cast unboxes the column value, so the column must hold the
                            // enum's underlying integer type or an InvalidCastException is thrown.
                            AdminSystemsList.Add((AdminSystems)Reader["AdminSystems_ID"]);
                        }
                    }
                }
            }

            return AdminSystemsList;
        }
    }
}
