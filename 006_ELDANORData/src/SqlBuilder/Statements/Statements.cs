// ELDANOR.Data.Controllers.SqlBuilder.Statements: the project's own SQL statement builders, written from their use in
// Userinfo.UpdateUserInfo (the values are written into the statement as T-SQL literals).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ELDANOR.Data.Controllers.SqlBuilder.Statements;

namespace ELDANOR.Data.Controllers.SqlBuilder.Statements
{
    public class WhereCondition
    {
        public enum ComparisonType
        {
            Equal
        }

        public class Condition
        {
            public Condition(string column, ComparisonType comparison, object value)
            {
                Column = column;
                Comparison = comparison;
                Value = value;
            }

            public string Column { get; }
            public ComparisonType Comparison { get; }
            public object Value { get; }

            /// <summary>
            /// A null value becomes Is Null rather than = Null, since an equality test with NULL
            /// matches no row in SQL; a column Note with the value it's gives [Note] = N'it''s'.
            /// </summary>
            public override string ToString() =>
                SqlLiteral.Name(Column) + (Value == null ? " Is Null" : " = " + SqlLiteral.Value(Value));
        }

        public List<Condition> Segments { get; } = new List<Condition>();

        public WhereCondition AddSegment(Condition condition)
        {
            Segments.Add(condition);
            return this;
        }

        /// <summary>
        /// With no segments the result is empty, so the statement gets no Where clause; each
        /// segment is wrapped in parentheses and they are joined with And.
        /// </summary>
        public override string ToString() =>
            Segments.Count == 0 ? "" : " Where " + string.Join(" And ", Segments.Select(s => "(" + s + ")"));
    }

    public static class SqlLiteral
    {
        /// <summary>
        /// Brackets the name and doubles any closing bracket, so a]b becomes [a]]b]; a null name
        /// throws.
        /// </summary>
        public static string Name(string name) => "[" + name.Replace("]", "]]") + "]";

        /// <summary>
        /// Case order matters: DateTime and enums are tested before IFormattable, which they also
        /// implement, so a date gets the fixed ISO-like format with milliseconds and an enum gives
        /// its number rather than its name. Numbers use the invariant culture, so 1.5m is written
        /// 1.5 whatever the thread culture; anything left over is quoted as a string via ToString.
        /// </summary>
        public static string Value(object value) => value switch
        {
            null => "Null",
            string s => "N'" + s.Replace("'", "''") + "'",
            bool b => b ? "1" : "0",
            DateTime d => "'" + d.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'",
            Enum e => Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => Value(value.ToString())
        };
    }
}

namespace ELDANOR.Data.Controllers.SqlBuilder.Statements.Update
{
    public class UpdateSqlStatement
    {
        public UpdateSqlStatement(string table) => Table = table;

        public string Table { get; }
        public List<KeyValuePair<string, object>> SetValues { get; } = new List<KeyValuePair<string, object>>();
        public WhereCondition Where { get; set; } = new WhereCondition();

        /// <summary>
        /// Table Users with one pair (Age, 30) and a Where on Id equal to 5 gives Update [Users]
        /// Set [Age] = 30 Where ([Id] = 5); since WhereCondition's text starts with its own space.
        /// </summary>
        public string GenerateQuery() =>
            "Update " + SqlLiteral.Name(Table) + " Set " +
            string.Join(", ", SetValues.Select(v => SqlLiteral.Name(v.Key) + " = " + SqlLiteral.Value(v.Value))) + Where + ";";
    }
}

namespace ELDANOR.Data.Controllers.SqlBuilder.Statements.Insert
{
    public class InsertSqlStatement
    {
        public InsertSqlStatement(string table) => Table = table;

        public string Table { get; }
        public List<string> Columns { get; } = new List<string>();
        public List<List<object>> Rows { get; } = new List<List<object>>();

        /// <summary>
        /// Each row's values are written in list order to line up with Columns; columns A, B with
        /// rows (1, "x") and (2, null) give Insert Into [T] ([A], [B]) Values (1, N'x'), (2, Null);
        /// </summary>
        public string GenerateQuery() =>
            "Insert Into " + SqlLiteral.Name(Table) + " (" + string.Join(", ", Columns.Select(SqlLiteral.Name)) + ") Values " +
            string.Join(", ", Rows.Select(r => "(" + string.Join(", ", r.Select(SqlLiteral.Value)) + ")")) + ";";
    }
}
