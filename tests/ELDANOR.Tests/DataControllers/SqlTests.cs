/*
 * Tests SqlHandler's string protection and where-clause injection, its rendering of a
 * parameterised command as runnable SQL text, the conversion of lists into table-valued
 * parameters, and the SqlBuilder statements that write literal values into update and insert text.
 * The assertions fix the exact output, so any change to spacing, casing or quoting in these
 * helpers shows up here. No database is used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ELDANOR.Data.Controllers;
using ELDANOR.Data.Controllers.SqlBuilder.Statements;
using ELDANOR.Data.Controllers.SqlBuilder.Statements.Insert;
using ELDANOR.Data.Controllers.SqlBuilder.Statements.Update;
using Microsoft.Data.SqlClient;
using Xunit;

namespace ELDANOR.Tests.DataControllers
{
    public class SqlHandlerTests
    {
        [Fact]
        public void InjectProtect_RemovesSemicolonsAndDoublesQuotes()
        {
            // Semicolons are removed and each single quote is doubled; the rest, including the
            // words after the removed semicolon, stays.
            string input = "O'Brien'; Drop Table Students";
            SqlHandler.InjectProtect(ref input);
            Assert.Equal("O''Brien'' Drop Table Students", input);
        }

        [Theory]
        [InlineData(null)]
        [InlineData(" ")]
        public void InjectProtect_RejectsEmptyInput(string input)
        {
            // Null and whitespace-only input both throw a plain Exception whose message carries
            // the error key.
            var ex = Assert.Throws<Exception>(() => SqlHandler.InjectProtect(ref input));
            Assert.Contains("InternalDataError_Input_Is_Null_Or_Empty", ex.Message);
        }

        [Fact]
        public void InjectSqlWhere_FillsBothMarkers_AndLeavesSqlWithoutWhere()
        {
            // The where text reaches the second marker with the STAT part of the table name
            // removed, even though it is written in upper case here, so the removal ignores case.
            string sql = "Where 1=1 " + SqlHandler.SQL_INJECT_WHERE + " Union Where 1=1 " + SqlHandler.SQL_INJECT_WHERE_WITHOUT_STAT;
            string where = "And (Absence_STAT_TimeTableNewEntries.Activity = 'A')";

            Assert.Equal("Where 1=1 And (Absence_STAT_TimeTableNewEntries.Activity = 'A') Union Where 1=1 And (Absence_TimeTableNewEntries.Activity = 'A')",
                SqlHandler.InjectSqlWhere(sql, where));
            // A null where clause returns the very same string instance, unchanged.
            Assert.Same(sql, SqlHandler.InjectSqlWhere(sql, null));
        }

        [Theory]
        [InlineData("EUD", true, "And X AND (ISNULL(Absence_Stat_TimeTableNewEntries.ActivityType, '') = @activityType)")]
        [InlineData("O'H", false, "And X AND (ISNULL(Absence_Stat_TimeTableNewEntries.ActivityType, '') = 'O''H')")]
        [InlineData("all", false, "And X ")]
        public void InjectSqlWhere_FiltersOnActivityType(string activityType, bool useParam, string expected)
        {
            string where = "And X AND (Absence_Stat_TimeTableNewEntries.ActivityType IS NULL)";
            Assert.Equal(expected, SqlHandler.InjectSqlWhere(SqlHandler.SQL_INJECT_WHERE, where, activityType, useParam));
        }

        [Fact]
        public void GetExecutableSql_DeclaresParametersAndTableValuedParameters()
        {
            // The command mixes scalar parameters of three SQL types with two table-valued ones,
            // so each form of declaration is exercised.
            var command = new SqlCommand("Select * From Students Where StudieNr = @username And SLI_ID In (Select ID From @IDs)");
            command.Parameters.Add(new SqlParameter { ParameterName = "username", SqlDbType = SqlDbType.NVarChar, Value = "o'b" });
            command.Parameters.Add(new SqlParameter { ParameterName = "active", SqlDbType = SqlDbType.Bit, Value = true });
            command.Parameters.Add(new SqlParameter { ParameterName = "from", SqlDbType = SqlDbType.Date, Value = new DateTime(2026, 3, 9) });
            command.Parameters.Add(SQL.ConvertToSQLParameter(new List<int> { 7, 9 }, "IDs"));
            command.Parameters.Add(SQL.ConvertToSQLParameter(new List<string> { "ab" }, "Names"));

            string sql = SqlHandler.GetExecutableSql(command);

            // Strings are declared with their own length, 3 for o'b, and quoted with the quote
            // doubled; bits become 1, and dates become a Convert with style 105, day-month-year.
            Assert.Contains("declare @username\tNVarChar (3)\t= 'o''b'", sql);
            Assert.Contains("declare @active\tBit\t= 1", sql);
            Assert.Contains("declare @from\tDate\t= Convert(Date, '09-03-2026', 105)", sql);
            Assert.Contains("DECLARE @IDs AS dbo.ELDANORIntID", sql);
            // Table-valued rows are listed one per line, each after the first starting with a
            // comma, and the original command text ends the script after all declarations.
            Assert.Contains("(7)" + Environment.NewLine + ", (9)", sql);
            Assert.Contains("DECLARE @Names AS dbo.ELDANORStringID", sql);
            Assert.Contains("('ab')", sql);
            Assert.EndsWith(command.CommandText, sql);
        }

        [Fact]
        public void ConvertTo_BuildsTableValuedParametersOfTheRightType()
        {
            // A list of strings becomes a table with one string column named ID and one row per
            // item.
            DataTable table = SQL.ConvertToDatatable(new List<string> { "a", "b" });
            Assert.Equal(typeof(string), table.Columns["ID"].DataType);
            Assert.Equal(2, table.Rows.Count);

            // The key of the pair is the SQL table type name chosen by element type, here the one
            // for ints.
            KeyValuePair<string, DataTable> pair = SQL.ConvertToKeyValuePair(new List<int> { 1, 2, 3 });
            Assert.Equal("ELDANORIntID", pair.Key);
            Assert.Equal(3, pair.Value.Rows.Count);

            // A string list becomes a Structured parameter with the string table type and the
            // given name.
            SqlParameter parameter = SQL.ConvertToSQLParameter(new List<string> { "x" }, "Users");
            Assert.Equal(SqlDbType.Structured, parameter.SqlDbType);
            Assert.Equal("ELDANORStringID", parameter.TypeName);
            Assert.Equal("Users", parameter.ParameterName);
        }
    }

    public class SqlBuilderTests
    {
        [Fact]
        public void UpdateStatement_WritesLiteralsAndWhere()
        {
            var update = new UpdateSqlStatement("Students");
            update.SetValues.Add(new KeyValuePair<string, object>("PrivateMail", "a'b@x.dk"));
            update.SetValues.Add(new KeyValuePair<string, object>("NeverReceiveSMS", true));
            update.SetValues.Add(new KeyValuePair<string, object>("PicturePrivacySetting", 2));
            update.SetValues.Add(new KeyValuePair<string, object>("DateTimeStamp", new DateTime(2026, 1, 2, 3, 4, 5)));
            update.Where = new WhereCondition().AddSegment(new WhereCondition.Condition("StudieNr", WhereCondition.ComparisonType.Equal, "s1"))
                .AddSegment(new WhereCondition.Condition("UserDomain", WhereCondition.ComparisonType.Equal, null));

            // Strings become N'' literals with quotes doubled, bools 1, numbers bare and dates ISO
            // with milliseconds; each where condition is bracketed and joined with And, and a null
            // value becomes Is Null.
            Assert.Equal("Update [Students] Set [PrivateMail] = N'a''b@x.dk', [NeverReceiveSMS] = 1, [PicturePrivacySetting] = 2, " +
                         "[DateTimeStamp] = '2026-01-02T03:04:05.000' Where ([StudieNr] = N's1') And ([UserDomain] Is Null);", update.GenerateQuery());
        }

        [Fact]
        public void InsertStatement_WritesColumnsAndRows()
        {
            var insert = new InsertSqlStatement("ActivitiesSMSPhoneNumbers");
            insert.Columns.AddRange(new[] { "UserName", "PhoneNumber", "Language" });
            // Null cells become Null and decimals use a dot; each row is a bracketed list after
            // Values, the rows are separated by commas, and the statement ends with a semicolon.
            insert.Rows.Add(new List<object> { "s1", null, 1.5m });
            insert.Rows.Add(new List<object> { "s2", "+45 1234", 2 });

            Assert.Equal("Insert Into [ActivitiesSMSPhoneNumbers] ([UserName], [PhoneNumber], [Language]) Values (N's1', Null, 1.5), (N's2', N'+45 1234', 2);",
                insert.GenerateQuery());
        }
    }
}
