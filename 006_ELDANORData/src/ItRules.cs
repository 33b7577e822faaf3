/*
 * Fetches the IT rules text for a user and domain using SQL loaded from an embedded resource. It
 * returns the first result row as an ItRulesItem, or null when nothing matches.
 */
using System.Data.Common;
using Microsoft.Data.SqlClient;
using System.Data;
using ELDANOR.Data.Models.ItRules;

namespace ELDANOR.Data.Controllers;

public class ItRules
{
    public static ItRulesItem GetItRulesText(DbConnection conn, string username, string domain)
    {
        var sql = Helper.LoadResourceAsString("ItRules.GetItRulesText.sql");
        var command = conn.CreateCommand();
        command.Parameters.Add(new SqlParameter()
        {
            ParameterName = "@username",
            Value = username,
            SqlDbType = SqlDbType.NVarChar
        });
        command.Parameters.Add(new SqlParameter()
        {
            ParameterName = "@domain",
            Value = domain,
            SqlDbType = SqlDbType.NVarChar
        });
        command.CommandText = sql;
        var reader = command.ExecuteReader();
        if (!reader.HasRows)
        {
            reader.Close();
            return null;
        }
        else
        {
            reader.Read();
            var text = new ItRulesItem();

            // Only the first row is read, and NULL columns become empty strings through ToString.
            // The reader is closed before either return.
            text.Description = reader["Description"].ToString();
            text.HtmlCode = reader["HTMLCode"].ToString();
            text.HtmlCodeDk = reader["HTMLCodeDK"].ToString();
            reader.Close();
            return text;
        }
    }
}
