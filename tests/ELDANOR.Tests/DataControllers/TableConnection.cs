/*
 * The data layer creates commands from this fake connection as usual; each reader request takes
 * the next prepared table and each non-query only records its text. Tests must queue exactly one
 * table per reading statement, in the order the code issues them, because a read with no table
 * left dequeues from an empty queue and throws InvalidOperationException. It also serves as the
 * report generator's connection creator by returning itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ELDANOR.Data.Controllers.Absence.Generators;
using Microsoft.Data.SqlClient;

namespace ELDANOR.Tests.DataControllers
{
    // SQL Server cannot run here: this connection answers each statement the data layer executes with the next of the
    // given tables, shaped like that statement's rows, and keeps the statements it was sent.
    internal class TableConnection : DbConnection, ReportsGenerator.IConnnectionCreator
    {
        /// <summary>
        /// Tables are used in first-in, first-out order, one per ExecuteDbDataReader call.
        /// </summary>
        private readonly Queue<DataTable> tables;
        /// <summary>
        /// Each reader or non-query statement is appended here in the order it runs; ExecuteScalar
        /// throws before anything is recorded.
        /// </summary>
        public List<string> Statements { get; } = new List<string>();

        public TableConnection(params DataTable[] tables) => this.tables = new Queue<DataTable>(tables);

        // Column types come from each column's first value that is not DBNull.
        public static DataTable Table(string[] columns, params object[][] rows)
        {
            var table = new DataTable();
            for (int i = 0; i < columns.Length; i++)
                table.Columns.Add(columns[i], rows.Select(r => r[i]).FirstOrDefault(v => v != DBNull.Value)?.GetType() ?? typeof(string));
            foreach (var row in rows) table.Rows.Add(row);
            return table;
        }

        /// <summary>
        /// Returning itself lets the report generator run its statements against the same queue.
        /// </summary>
        public DbConnection GetConnection() => this;
        public override string ConnectionString { get; set; } = "";
        public override string Database => "";
        public override string DataSource => "";
        public override string ServerVersion => "";
        /// <summary>
        /// State always reports Open, so code that checks it goes straight on, and Open and Close
        /// do nothing.
        /// </summary>
        public override ConnectionState State => ConnectionState.Open;
        public override void ChangeDatabase(string databaseName) { }
        public override void Close() { }
        public override void Open() { }
        /// <summary>
        /// Transactions and ExecuteScalar throw NotSupportedException, so code under test that uses
        /// them fails instead of going on silently.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();
        protected override DbCommand CreateDbCommand() => new TableCommand(this);

        private class TableCommand : DbCommand
        {
            private readonly TableConnection connection;
            /// <summary>
            /// The parameter collection is taken from a SqlCommand, so added SqlParameters are
            /// accepted as they would be against SQL Server.
            /// </summary>
            private readonly DbParameterCollection parameters = new SqlCommand().Parameters;
            public TableCommand(TableConnection connection) => this.connection = connection;

            public override string CommandText { get; set; }
            public override int CommandTimeout { get; set; }
            public override CommandType CommandType { get; set; }
            public override bool DesignTimeVisible { get; set; }
            public override UpdateRowSource UpdatedRowSource { get; set; }
            protected override DbConnection DbConnection { get; set; }
            protected override DbParameterCollection DbParameterCollection => parameters;
            protected override DbTransaction DbTransaction { get; set; }
            public override void Cancel() { }
            /// <summary>
            /// A non-query is recorded and reports zero rows affected.
            /// </summary>
            public override int ExecuteNonQuery() { connection.Statements.Add(CommandText); return 0; }
            public override object ExecuteScalar() => throw new NotSupportedException();
            public override void Prepare() { }
            protected override DbParameter CreateDbParameter() => new SqlParameter();

            protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
            {
                connection.Statements.Add(CommandText);
                // The text is recorded before the dequeue, so a statement shows up in Statements
                // even when no table is left for it.
                return connection.tables.Dequeue().CreateDataReader();
            }
        }
    }
}
