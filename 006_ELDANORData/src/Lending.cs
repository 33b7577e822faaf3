/*
 * Lists the items lent to a user by running SQL loaded from a resource and mapping each row of the
 * first result table to a LendingItem.
 */
using System.Collections.Generic;
using ELDANOR.Data.Models.Lending;
using ELDANOR.Data.Models.ItRules;
using Microsoft.Data.SqlClient;
using System.Data.Common;
using System.Data;
using ELDANOR.Data.Models;

namespace ELDANOR.Data.Controllers;

public static class Lending
{
    public static List<LendingItem> GetLendingItems(DbConnection localSqlConnection, string username)
    {
        // Throws on a null or blank username before any query runs; otherwise it drops semicolons
        // and doubles single quotes in the value before the value is bound.
        SqlHandler.InjectProtect(ref username);
        var sql = Helper.LoadResourceAsString("Lending.GetLendingForUser.sql");
        var command = localSqlConnection.CreateCommand();
        command.CommandText = sql;
        command.Parameters.Add(new SqlParameter()
        {
            ParameterName = "@username",
            Value = username,
            SqlDbType = SqlDbType.NVarChar
        });


        var ds = SqlHandler.FillDataSet(command);

        List<LendingItem> lendingItems = new List<LendingItem>();
        foreach (DataRow Row in ds.Tables[0].Rows)
        {
            // Recalled and Price are cast directly, so a NULL in either column throws
            // InvalidCastException, while NULL text columns become empty strings.
            lendingItems.Add(new LendingItem()
            {
                Author = Row["Author"].ToString(),
                Edition = Row["Edition"].ToString(),
                ISBN = Row["ISBN"].ToString(),
                Publisher = Row["Publisher"].ToString(),
                Recalled = (bool)Row["Recalled"],
                SubTitle = Row["SubTitle"].ToString(),
                Title = Row["Title"].ToString(),
                Price = (decimal)Row["Price"]
            });
        }

        return lendingItems;
    }
}
