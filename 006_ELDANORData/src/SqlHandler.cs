/*
 * Shared ADO.NET helpers for the data controllers. They turn a command into a runnable script with
 * a DECLARE for each parameter, read fields from readers and rows with fallbacks for missing or
 * NULL values, and load every result set of a command into a DataSet. They also run SQL into model
 * lists or datasets and splice WHERE fragments into SQL at marker comments. FillDataSet is the
 * shared reading core. ReadToModelList, ExecuteSql and ReadSqlDataset dispose the connection they
 * are given, so it cannot be reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using ELDANOR.Common;
using ELDANOR.Data.Models;

namespace ELDANOR.Data.Controllers;

public static class SqlHandler
{
    /// <summary>
    /// Markers replaced by InjectSqlWhere; they start with -- so SQL that keeps them still runs
    /// with them as line comments.
    /// </summary>
    public static readonly string SQL_INJECT_WHERE = "--@SQL_INJECT_WHERE--";
    public static readonly string SQL_INJECT_WHERE_WITHOUT_STAT = "--@SQL_INJECT_WHERE_WITHOUT_STAT--";
    /// <summary>
    /// Seconds, the unit DbCommand.CommandTimeout uses, so 1800 is 30 minutes.
    /// </summary>
    public static readonly int CommandTimeout = 1800;

    /// <summary>
    ///     Removes semicolon and replaces single quotes with two single quotes in a way to not allow
    ///     unprotected Sql to be set to the database
    /// </summary>
    /// <param name="input"></param>
    /// <exception cref="Exception"></exception>
    public static void InjectProtect(ref string input)
    {
        // Blank input throws; otherwise semicolons are dropped and each single quote is doubled,
        // so a'b; becomes a''b.
        if (string.IsNullOrWhiteSpace(input))
        {
            throw new Exception(ELDANORExceptionCode.InternalDataError_Input_Is_Null_Or_Empty +
                                " Input is null or empty");
        }

        input = input.Replace(";", "");
        input = input.Replace("'", "''");
    }

    public static int GetSliId(DbConnection conn, string username, ObjectTypes objectType)
    {
        var command = conn.CreateCommand();
        // The username is matched against the SLI employee or student column, depending on
        // objectType. Only the first ID is read, and a miss closes the reader and throws an
        // ObjectNotFound error.
        if (objectType.Equals(ObjectTypes.Employee))
        {
            command.CommandText = "select ID from SLI where SLI_ID_Employee = @username";
        }
        else if (objectType.Equals(ObjectTypes.Student))
        {
            command.CommandText = "select ID from SLI where SLI_ID_Student = @username";
        }

        command.Parameters.Add(new SqlParameter
        {
            ParameterName = "@username",
            Value = username,
            SqlDbType = SqlDbType.NVarChar
        });

        var reader = command.ExecuteReader();
        if (!reader.HasRows)
        {
            reader.Close();
            throw new Exception(ELDANORExceptionCode.ObjectNotFound_SliID_Not_Found + "SLI ID not found for user " +
                                username);
        }

        reader.Read();
        var id = (int)reader["ID"];
        reader.Close();
        return id;
    }


    /// <summary>
    ///     Read executable SQL statement with declared parameters for direct execution in SQL Server
    /// </summary>
    /// <param name="command"></param>
    /// <returns></returns>
    public static string GetExecutableSql(DbCommand command)
    {
        // Writes a DECLARE for each parameter followed by the command text, so the command can be
        // run by hand with the same values.
        var sb = new StringBuilder();

        // Add parameter declarations
        foreach (DbParameter param in command.Parameters)
        {
            if (param is SqlParameter sp)
            {
                // A table-valued parameter becomes a DECLARE of its table type plus an INSERT from
                // a VALUES list built from each row's first column. Only ELDANORStringID and
                // ELDANORIntID are handled; any other type name throws.
                if (sp.Value != null && sp.Value.GetType() == typeof(DataTable))
                {
                    sb.AppendLine($"""

                                   DECLARE @{sp.ParameterName} AS dbo.{sp.TypeName}

                                   --Insert Values
                                   INSERT INTO @{sp.ParameterName}
                                   Select * From (VALUES
                                   """);
                    var dataTable = (DataTable)sp.Value;
                    // For ELDANORIntID rows 4 and 7 this yields (4), (7), each on its own line;
                    // string IDs are wrapped in single quotes.
                    sb.Append(string.Join(", ", dataTable.AsEnumerable().Select(s => sp.TypeName switch
                    {
                        "ELDANORStringID" => "('" + s[0] + "')" + Environment.NewLine,
                        "ELDANORIntID" => "(" + s[0] + ")" + Environment.NewLine,
                        _ => throw new Exception(sp.TypeName + " Not supported")
                    })));

                    sb.AppendLine(") AS value(v)");
                    sb.Append(Environment.NewLine);
                }
                else
                {
                    // Scalar values are declared with the type from ParameterTypeToString and the
                    // literal from ParameterValueForSQL, separated by tabs.
                    sb.AppendLine("declare @" + sp.ParameterName + "\t" +
                                  ParameterTypeToString(sp) + "\t= " +
                                  ParameterValueForSQL(sp));
                }
            }
            else if (param is DbParameter dbParam)
            {
                // Non-SQL Server parameters get an untyped declare holding the value's ToString
                // text as is.
                sb.AppendLine($"declare @{dbParam.ParameterName}\t= {dbParam.Value}");
            }
            else
            {
                sb.AppendLine("-- Unsupported parameter type: " + param.GetType().Name);
            }
        }

        sb.AppendLine();

        // Add the command text
        sb.Append(command.CommandText);

        return sb.ToString();
    }

    private static string ParameterTypeToString(SqlParameter sp)
    {
        // Only NVarChar gets a length, taken from the length of the value's text; a null or empty
        // value gets 1, because NVarChar (0) is not valid. For example, abc gives NVarChar (3).
        // Other types return the bare enum name, such as Int.
        switch (sp.SqlDbType)
        {
            case SqlDbType.NVarChar:
            {
                if (sp.Value == null)
                {
                    return sp.SqlDbType + " (" + 1 + ")";
                }
                else
                {
                    var length = sp.Value.ToString().Length;
                    if (length == 0)
                    {
                        length = 1;
                    }

                    return sp.SqlDbType + " (" + length + ")";
                }
            }
        }

        return sp.SqlDbType.ToString();
    }

    private static string ParameterValueForSQL(SqlParameter sp)
    {
        // Only a null reference becomes the literal null; DBNull.Value is not null and goes
        // through the type switch.
        if (sp.Value == null)
        {
            return "null";
        }

        var returnValue = "";

        switch (sp.SqlDbType)
        {
            case SqlDbType.Char:
            case SqlDbType.NChar:
            case SqlDbType.NText:
            case SqlDbType.NVarChar:
            case SqlDbType.Text:
            case SqlDbType.VarChar:
            case SqlDbType.Xml:
            case SqlDbType.Time:
                // Text-like types and Time are quoted, with inner quotes doubled, so it's becomes
                // 'it''s'.
                returnValue = "'" + sp.Value.ToString().Replace("'", "''") + "'";
                break;
            case SqlDbType.Bit:
                returnValue = $"{(Convert.ToBoolean(sp.Value) ? "1" : "0")}";
                break;
            case SqlDbType.Date:
                // Dates are written as dd-MM-yyyy text and converted with SQL Server style 105,
                // which reads that exact layout whatever the server's language settings.
                returnValue = "Convert(Date, '" + Convert.ToDateTime(sp.Value).ToString("dd-MM-yyyy") + "', 105)";
                break;
            case SqlDbType.DateTime2:
                returnValue = "Convert(DateTime2, '" + Convert.ToDateTime(sp.Value).ToString("dd-MM-yyyy HH:mm:ss.fff") + "', 105)";
                break;
            case SqlDbType.DateTime:
                returnValue = "Convert(DateTime, '" + Convert.ToDateTime(sp.Value).ToString("dd-MM-yyyy HH:mm:ss.fff") + "', 105)";
                break;
            case SqlDbType.DateTimeOffset:
                // A DateTimeOffset keeps its zzz offset, such as +01:00, in the text; any other
                // value is formatted as a plain date and time.
                returnValue = "Convert(DateTimeOffset, '" + (sp.Value is DateTimeOffset dto
                    ? dto.ToString("dd-MM-yyyy HH:mm:ss.fff zzz")
                    : Convert.ToDateTime(sp.Value).ToString("dd-MM-yyyy HH:mm:ss.fff")) + "', 105)";
                break;
            default:
                // Numbers and other types are written unquoted from ToString, so an Int 5 becomes
                // 5.
                returnValue = sp.Value.ToString().Replace("'", "''");
                break;
        }

        return returnValue;
    }

    /// <summary>
    ///     Safely get string from SQL, with empty as fallback.
    /// </summary>
    public static string SafeGetString(this DbDataReader reader, string fieldName)
    {
        // Looks up the name, ignoring case, in the reader's schema table before indexing, so a
        // missing column or a NULL value yields an empty string instead of throwing.
        foreach (DataRow row in reader.GetSchemaTable().Rows)
        {
            if (row["ColumnName"].ToString().Equals(fieldName, StringComparison.OrdinalIgnoreCase))
            {
                return reader[fieldName] == DBNull.Value ? string.Empty : reader[fieldName].ToString();
            }
        }

        return string.Empty;
    }

    /// <summary>
    ///     Safely get string from SQL, with empty as fallback.
    /// </summary>
    public static string SafeGetString(this DataRow reader, string fieldName)
    {
        // Same lookup against the row's table columns.
        foreach (DataColumn column in reader.Table.Columns)
        {
            if (column.ColumnName.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
            {
                return reader[fieldName] == DBNull.Value ? string.Empty : reader[fieldName].ToString();
            }
        }

        return string.Empty;
    }

    /// <summary>
    ///     Safely get list of names from DataRow
    /// </summary>
    public static List<string> GetNames(this DataRow reader)
    {
        var namelist = new List<string>();
        foreach (DataColumn column in reader.Table.Columns)
        {
            namelist.Add(column.ColumnName);
        }

        return namelist;
    }


    /// <summary>
    ///     Safely get number from sql, with 0 as fallback.
    /// </summary>
    public static int SafeGetNumber(this DataRow reader, string fieldName)
    {
        foreach (DataColumn row in reader.Table.Columns)
        {
            if (row.ColumnName.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
            {
                // A missing column or NULL gives 0; any other value goes through Convert.ToInt32,
                // which throws for non-numeric text or out-of-range values.
                return reader[fieldName] == DBNull.Value ? 0 : Convert.ToInt32(reader[fieldName]);
            }
        }

        return 0;
    }

    public static bool IsDBNull(this DataRow reader, int columnIndex)
    {
        var columns = reader.Table.Columns;
        // An index outside 0 to Count-1 counts as null instead of throwing.
        if (columnIndex >= columns.Count || columnIndex < 0)
        {
            return true;
        }

        var column = reader[columnIndex];
        return reader[columnIndex] == DBNull.Value;
    }

    public static DataSet FillDataSet(DbCommand SQLCmd)
    {
        // Runs the async loader on a thread-pool task and blocks for its result;
        // GetAwaiter().GetResult() rethrows the original exception, not an AggregateException.
        return Task.Run(async () => await FillDataSetAsync(SQLCmd)).GetAwaiter().GetResult();
    }

    public static async Task<DataSet> FillDataSetAsync(DbCommand SQLCmd)
    {
        var ds = new DataSet();

        var reader = await SQLCmd.ExecuteReaderAsync();
        // DataTable.Load consumes one result set, moves the reader to the next and closes it after
        // the last. The loop therefore adds one table per result set in order, so two SELECTs give
        // Tables[0] and Tables[1].
        do
        {
            var dsTable = new DataTable();
            dsTable.Load(reader);
            ds.Tables.Add(dsTable);
        } while (!reader.IsClosed);

        return ds;
    }

    public static List<T> ReadToModelList<T>(DbConnection connection, string sql, List<SqlParameter> parameters,
        Func<DataRow, T> handler)
    {
        // The short overload uses a 30-second timeout.
        return ReadToModelList(connection, sql, parameters, 30, handler);
    }

    public static List<T> ReadToModelList<T>(DbConnection connection, string sql, List<SqlParameter> parameters,
        int CommandTimeout, Func<DataRow, T> handler)
    {
        var returnlist = new List<T>();
        // The using block disposes the caller's connection, even on exceptions, so each call needs
        // a fresh connection.
        using (connection)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            command.CommandTimeout = CommandTimeout;
            if (parameters != null)
            {
                command.Parameters.AddRange(parameters.ToArray());
            }

            var ds = FillDataSet(command);

            // Only the first result table is mapped; the handler runs once per row, and the list
            // keeps the rows' order.
            var dt = ds.Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                returnlist.Add(handler.Invoke(dr));
            }
        }

        return returnlist;
    }

    public static string InjectSqlWhere(string sql, string injectedSqlWhere)
    {
        // A null fragment returns the SQL unchanged with its markers intact as comments, whereas
        // an empty string removes them.
        if (injectedSqlWhere == null)
        {
            return sql;
        }

        var reSql = sql.Replace(SQL_INJECT_WHERE, injectedSqlWhere);

        //Replace sql without Stat-Logic
        if (reSql.Contains(SQL_INJECT_WHERE_WITHOUT_STAT))
        {
            // The without-stat marker gets the same fragment with each Absence_STAT_ prefix, in
            // any case, turned into Absence_, so Absence_Stat_TimeTableNewEntries becomes
            // Absence_TimeTableNewEntries.
            reSql = reSql.Replace(SQL_INJECT_WHERE_WITHOUT_STAT,
                Regex.Replace(injectedSqlWhere, "Absence_STAT_", "Absence_", RegexOptions.IgnoreCase));
        }

        return reSql;
    }

    /// <summary>
    ///     Handle Timetable SQL.
    ///     activiytyType InServiceCourse is left out as it is a parameter to the Sql sproc.
    /// </summary>
    /// <returns></returns>
    public static string InjectSqlWhere(string sql, string injectedSqlWhere, string activityType, bool useParam)
    {
        if (injectedSqlWhere == null)
        {
            return sql;
        }

        // A specific activity type replaces the IS NULL clause with an equality test, or appends
        // the test when the clause is absent; blank or all removes the clause so that every type
        // passes. For example, Lab with useParam false gives = 'Lab', while useParam true needs
        // the caller to add an @activityType parameter.
        var searchString = "AND (Absence_Stat_TimeTableNewEntries.ActivityType IS NULL)";
        var replaceString = useParam
            ? "AND (ISNULL(Absence_Stat_TimeTableNewEntries.ActivityType, '') = @activityType)"
            : "AND (ISNULL(Absence_Stat_TimeTableNewEntries.ActivityType, '') = '" + activityType?.Replace("'", "''") + "')";
        if (!string.IsNullOrWhiteSpace(activityType) && !activityType.Equals("all", StringComparison.OrdinalIgnoreCase))
        {
            if (injectedSqlWhere.Contains(searchString))
            {
                injectedSqlWhere = injectedSqlWhere.Replace(searchString, replaceString);
            }
            else
            {
                injectedSqlWhere += replaceString;
            }
        }
        else
        {
            injectedSqlWhere = injectedSqlWhere.Replace(searchString, "");
        }


        //Handle activity type filtering
        var reSql = sql.Replace(SQL_INJECT_WHERE, injectedSqlWhere);

        //Replace sql without Stat-Logic
        if (reSql.Contains(SQL_INJECT_WHERE_WITHOUT_STAT))
        {
            reSql = reSql.Replace(SQL_INJECT_WHERE_WITHOUT_STAT,
                Regex.Replace(injectedSqlWhere, "Absence_STAT_", "Absence_", RegexOptions.IgnoreCase));
        }

        return reSql;
    }

    public static int ExecuteSql(DbConnection connection, string sql, List<SqlParameter> parameters)
    {
        // Returns ExecuteNonQuery's affected-row count and disposes the connection afterwards.
        using (connection)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            if (parameters != null)
            {
                command.Parameters.AddRange(parameters.ToArray());
            }

            return command.ExecuteNonQuery();
        }
    }

    public static DataSet ReadSqlDataset(DbConnection connection, string sql, List<SqlParameter> parameters)
    {
        using (connection)
        {
            // Returns every result set through FillDataSet, then disposes the connection.
            var command = connection.CreateCommand();
            command.CommandText = sql;
            if (parameters != null)
            {
                command.Parameters.AddRange(parameters.ToArray());
            }

            return FillDataSet(command);
        }
    }
}
