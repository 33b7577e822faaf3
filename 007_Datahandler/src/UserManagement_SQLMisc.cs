/*
 * Collects SQL Server helpers built around the shared SQLDBConnection and CommandTimeOut.
 * GetTableIDColumn maps a table name to its key column, and SaveToDB uses that mapping to choose
 * between an INSERT that returns the new identity and an UPDATE by key. CopyTable only builds an
 * INSERT ... SELECT over the columns the two tables have in common, and CopyTable_Execute runs it.
 * GetTableCreatedDate and GetSQLFieldNamesFromSQLQuery open their own connections, so their
 * queries and session settings do not touch the shared one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Utilities;

namespace UserManagement
{
    public partial class UserManagement
    {
        /// <summary>
        /// Returns the creation time from sys.tables, or DateTime.MinValue when no table matches.
        /// </summary>
        public async Task<DateTime> GetTableCreatedDate(string TableName)
        {
            var LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync("");
            try
            {
                // The name is matched with LIKE, so % and _ in TableName act as wildcards. If
                // several tables match, the first row the server returns is used, because the
                // query has no ORDER BY.
                var LocalSQLCommand = new SqlCommand(@"
Select create_date 
From sys.tables 
where 
(Name Like @TableName) 
", LocalSQLDBConnection) { CommandTimeout = CommandTimeOut };
                LocalSQLCommand.Parameters.AddWithValue("@TableName", TableName ?? "");
                // The using declaration disposes the reader when the try block exits, before the
                // finally block disposes its connection.
                using var reader = await LocalSQLCommand.ExecuteReaderAsync();
                if (!reader.HasRows)
                {
                    return DateTime.MinValue;
                }

                reader.Read();
                return (DateTime)reader["create_date"];
            }
            finally
            {
                if (LocalSQLDBConnection != null)
                {
                    LocalSQLDBConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// MAX over an empty ConfigurationTable still yields one row holding NULL. The DBNull check
        /// turns that into DateTime.MinValue.
        /// </summary>
        public async Task<DateTime> GetTemplateMaxLastModifiedDate()
        {
            var reader = await new SqlCommand("Select Max(LastModified) As MaxLastModified From ConfigurationTable", SQLDBConnection) { CommandTimeout = CommandTimeOut }.ExecuteReaderAsync();
            if (!reader.HasRows)
            {
                reader.Close();
                return DateTime.MinValue;
            }

            reader.Read();
            var result = reader["MaxLastModified"] == DBNull.Value ? DateTime.MinValue : (DateTime)reader["MaxLastModified"];

            reader.Close();

            return result;
        }

        /// <summary>
        /// Returns the SQL text without running it. It returns "" when either table is missing,
        /// when field names can't be read, or when the tables share no columns outside
        /// ExcludedColumns.
        /// </summary>
        public async Task<string> CopyTable(string SourceTableName, string DestinationTableName, List<string> ExcludedColumns, string Where = "")
        {
            if (!await DoesTableExist(SourceTableName)) return "";
            if (!await DoesTableExist(DestinationTableName)) return "";

            var SourceTableFieldNames = await GetTableFieldNamesAsync(SourceTableName);
            var DestinationTableFieldNames = await GetTableFieldNamesAsync(DestinationTableName);

            if (SourceTableFieldNames == null || DestinationTableFieldNames == null)
            {
                return "";
            }

            for (var x = 0; x < SourceTableFieldNames.Length; x++)
            {
                SourceTableFieldNames[x] = SourceTableFieldNames[x].ToLower();
            }

            // Lowercases the caller's ExcludedColumns list in place, so the caller sees the
            // changed entries afterwards.
            for (var x = 0; x < ExcludedColumns.Count; x++)
            {
                ExcludedColumns[x] = ExcludedColumns[x].ToLower();
            }

            var FieldList = "";
            // Columns are emitted in destination order and with destination spelling. For example,
            // source {ID, Name, Mail}, destination {id, Name, Phone} and excluded {"ID"} give
            // "Name".
            foreach (var DestinationFieldName in DestinationTableFieldNames)
            {
                if (SourceTableFieldNames.Contains(DestinationFieldName.ToLower()) && !ExcludedColumns.Contains(DestinationFieldName.ToLower()))
                {
                    FieldList += ", " + DestinationFieldName;
                }
            }

            if (string.IsNullOrWhiteSpace(FieldList)) return "";
            // Every entry was prefixed with ", ", so dropping the first two characters leaves a
            // clean list.
            FieldList = FieldList.Substring(2);

            // Where is appended as raw SQL after the keyword, so callers pass only the condition,
            // without "Where".
            var SQLStr = @"
Insert Into " + DestinationTableName + @" (" + FieldList + @")
Select " + FieldList + @"
From " + SourceTableName + @"
" + (!string.IsNullOrWhiteSpace(Where) ? "Where \r\n" + Where : "") + @"
";
            return SQLStr;
        }

        /// <summary>
        /// Runs the text from CopyTable on the shared connection. An empty result is treated as
        /// nothing to copy and returns silently.
        /// </summary>
        public async Task CopyTable_Execute(string SourceTableName, string DestinationTableName, List<string> ExcludedColumns, string Where = "")
        {
            var SQLStr = await CopyTable(SourceTableName, DestinationTableName, ExcludedColumns, Where);
            if (string.IsNullOrWhiteSpace(SQLStr)) return;
            await new SqlCommand(SQLStr, SQLDBConnection) {CommandTimeout = CommandTimeOut}.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Matches the name case-insensitively by lowercasing it. Any unlisted table falls back to
        /// "ID". A null TableName throws from ToLower.
        /// </summary>
        public string GetTableIDColumn(string TableName)
        {
            switch (TableName.ToLower())
            {
                case "configurationtable": return "Number";
                case "table_databaseinformation": return "Number";
                case "domainaccounts": return "DomainAccounts_ID";
                case "adattributes_howtoupdate_configurationtable": return "ADAttributes_HowToUpdate_ConfigurationTable_ID";
                case "skemabrikkeradminservers": return "SkemaBrikkerAdminServers_ID";
                case "sygehus_systemtype":
                    return "SystemTypeID";
                case "resetpasswordallowed": return "ResetPasswordAllowed_ID";
                case "resetpasswordfor": return "ResetPasswordFor_ID";
                case "resetpasswordcombined": return "ResetPasswordCombined_ID";
                case "disableenablefor": return "DisableEnableFor_ID";
                case "disableenableallowed": return "DisableEnableAllowed_ID";
                case "disableenablecombined": return "DisableEnableCombined_ID";
                case "activitieswebadgroups": return "ActivitiesWebADGroups_ID";
                case "skemabrikkerexchangesettings": return "SkemaBrikkerExchangeSettings_ID";
                case "examsadminservers": return "ExamsAdminServers_ID";
                case "moveuserdirs": return "MoveUserDirsID";
                case "mailaccounts": return "Mail_ID";
                case "languages": return "LCID";
                default: return "ID";
            }
        }

        /// <summary>
        /// ID 0 means insert and returns the new identity. Any other ID updates that row and
        /// returns the same ID. Each parameter's ParameterName doubles as the column name, so it is
        /// given without "@", and the list needs at least one entry.
        /// </summary>
        public async Task<int> SaveToDB(int ID, string TableName, List<SqlParameter> SqlParameters, bool UpdateFirstRow = false)
        {
            //UpdateFirstRow = true for one row tables - or if we only have one row in the table
            var IDField = GetTableIDColumn(TableName);
            // With UpdateFirstRow and no ID, the key of the first row the server returns is read,
            // so the call becomes an update. An empty table leaves ID at 0, so a row is inserted
            // instead.
            if ((UpdateFirstRow) && (ID == 0))
            {
                var SQLStr = "Select " + IDField + " From " + TableName;
                // This command sets no CommandTimeout, so the SqlCommand default applies.
                var LocalSQLCommand = new SqlCommand(SQLStr, SQLDBConnection);

                var reader = await LocalSQLCommand.ExecuteReaderAsync();
                if (reader.HasRows)
                {
                    reader.Read();
                    ID = Convert.ToInt32(reader[IDField]);
                }

                reader.Close();
            }

            string SQLString;
            if (ID == 0)
            {
                // For parameters Name and Mail this yields "Insert Into [T] ([Name], [Mail])
                // Values (@Name, @Mail)". The trailing ", " is cut twice.
                SQLString = "Insert Into [" + TableName + "] (";
                foreach (var SQLParameter in SqlParameters)
                {
                    SQLString += "[" + SQLParameter.ParameterName + "], ";
                }

                SQLString = SQLString.Substring(0, SQLString.Length - 2) + @")
Values
(";

                foreach (var SQLParameter in SqlParameters)
                {
                    SQLString += "@" + SQLParameter.ParameterName + ", ";
                }

                SQLString = SQLString.Substring(0, SQLString.Length - 2) + ")\r\n";
                // The SELECT runs in the same batch, so ExecuteScalar returns the identity this
                // insert created, converted to int.
                SQLString += "SELECT Convert(int, SCOPE_IDENTITY()) As ID\r\n";
            }
            else
            {
                SQLString = "Update [" + TableName + "] Set ";

                foreach (var SQLParameter in SqlParameters)
                {
                    SQLString += "[" + SQLParameter.ParameterName + "] = @" + SQLParameter.ParameterName + ", ";
                }

                // The WHERE clause embeds the integer ID as text, using the key column from
                // GetTableIDColumn.
                SQLString = string.Format("{0}\r\n Where ({1} = {2})", SQLString.Substring(0, SQLString.Length - 2), IDField, ID);
            }

            var SQLCommand = new SqlCommand();

            foreach (var SQLParameter in SqlParameters)
            {
                // The caller's parameter objects are changed in place. Null values become DBNull,
                // and a Bitmap is saved in its own RawFormat into a byte array typed as Image.
                if (SQLParameter.Value == null)
                {
                    SQLParameter.Value = DBNull.Value;
                }
                else if (SQLParameter.Value.GetType() == typeof(System.Drawing.Bitmap))
                {
                    var stream = new System.IO.MemoryStream();
                    ((System.Drawing.Bitmap)SQLParameter.Value).Save(stream, ((System.Drawing.Bitmap)SQLParameter.Value).RawFormat);
                    var ImageByteData = stream.ToArray();

                    SQLParameter.Value = ImageByteData;
                    SQLParameter.SqlDbType = SqlDbType.Image;
                }

                // The parameters are attached to this command's collection, and a SqlParameter
                // already held by one collection cannot be added to another.
                SQLCommand.Parameters.Add(SQLParameter);
            }

            SQLCommand.Connection = SQLDBConnection;
            SQLCommand.CommandText = SQLString;
            if (ID == 0)
            {
                ID = Convert.ToInt32(await SQLCommand.ExecuteScalarAsync());
            }
            else
            {
                await SQLCommand.ExecuteNonQueryAsync();
            }

            return ID;
        }

        //This method uses SET SHOWPLAN_XML ON (which is an old SQL server standard)
        //This method takes a query and returns all columns used in the query (in the join, where, select, and order by clauses)
        public async Task<List<string>> GetSQLFieldNamesFromSQLQuery(string SQLString)
        {
            // Result of the public overload. It holds the Predicate column names followed by the
            // SeekKeys column names, and a name found in both groups appears twice, because each
            // group is deduplicated separately.
            var ColumnList = new List<string>();

            // A separate connection keeps the SHOWPLAN setting away from the shared connection.
            // The using declaration disposes it even if the query throws before SHOWPLAN is turned
            // off.
            using var LocalSQLDBConnection = await Connect2SQLServerAsync(false, "");
            var LocalSQLCommand = new SqlCommand("SET SHOWPLAN_XML ON", LocalSQLDBConnection) { CommandTimeout = CommandTimeOut };
            await LocalSQLCommand.ExecuteNonQueryAsync();

            var LocalSQLCommand2 = new SqlCommand(SQLString, LocalSQLDBConnection) { CommandTimeout = CommandTimeOut };
            // With SHOWPLAN_XML on, the server returns the estimated plan instead of running the
            // query. The first column of the first row holds the plan XML.
            var reader = await LocalSQLCommand2.ExecuteReaderAsync();

            if (reader.HasRows)
            {
                reader.Read();
                var XMLStr = reader[0].ToString();

                var XMLResult = new System.Xml.XmlDocument();
                XMLResult.LoadXml(XMLStr);
                ColumnList.AddRange(GetSQLFieldNamesFromSQLQuery(XMLResult, "Predicate"));
                ColumnList.AddRange(GetSQLFieldNamesFromSQLQuery(XMLResult, "SeekKeys"));
            }

            reader.Close();

            var LocalSQLCommand3 = new SqlCommand("SET SHOWPLAN_XML OFF", LocalSQLDBConnection) { CommandTimeout = CommandTimeOut };
            await LocalSQLCommand3.ExecuteNonQueryAsync();

            return ColumnList;
        }

        /// <summary>
        /// Walks every element with the given tag name and collects the column attribute of each
        /// nested ColumnReference. Only references that also carry a table attribute count, and
        /// names are deduplicated case-insensitively.
        /// </summary>
        private List<string> GetSQLFieldNamesFromSQLQuery(System.Xml.XmlDocument XMLResult, string XMLFieldName)
        {
            var ColumnList = new List<string>();
            foreach (System.Xml.XmlElement Node in XMLResult.GetElementsByTagName(XMLFieldName))
            {
                var ColumnReferences = Node.GetElementsByTagName("ColumnReference");
                foreach (System.Xml.XmlElement ColumnReference in ColumnReferences)
                {
                    var IsTableOrIndex = false;
                    var ColumnName = "";
                    foreach (System.Xml.XmlAttribute Att in ColumnReference.Attributes)
                    {
                        if (Att.Name.Equals("column", StringComparison.OrdinalIgnoreCase)) ColumnName = Att.Value;
                        if (Att.Name.Equals("table", StringComparison.OrdinalIgnoreCase)) IsTableOrIndex = true;
                    }

                    if (IsTableOrIndex && !string.IsNullOrEmpty(ColumnName) && !ColumnList.Contains(ColumnName, StringComparer.OrdinalIgnoreCase)) ColumnList.Add(ColumnName);
                }
            }

            return ColumnList;
        }

        /// <summary>
        /// Returns false when the SkemaBrikkerNewEntries table is missing, so the SELECT never runs
        /// against an absent table. TOP 1 reads at most one row to test for any entry.
        /// </summary>
        public async Task<bool> DoesAnyTimeTableBlocksExist()
        {
            if (!await DoesTableExist("SkemaBrikkerNewEntries")) return false;
            var reader = await new SqlCommand("Select Top 1 1 From SkemaBrikkerNewEntries", SQLDBConnection) {CommandTimeout = CommandTimeOut}.ExecuteReaderAsync();
            if (!reader.HasRows)
            {
                reader.Close();
                return false;
            }

            reader.Close();
            return true;
        }
    }
}
