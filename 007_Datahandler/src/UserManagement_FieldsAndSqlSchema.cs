/*
 * Holds the connection, logging and configuration fields shared by this partial class, plus SQL
 * Server helpers built on them. The helpers read one AD attribute value for a user from the
 * configuration and Students tables, check whether schema objects exist, drop tables, indexes,
 * statistics and foreign keys through cursor-driven dynamic SQL, and build an empty DataTable that
 * mirrors a table's non-identity columns with their defaults and lengths. Most helpers run on the
 * shared SQLDBConnection field, so it must be open before they are called. GetADAttributeFromDB is
 * the exception: it opens and disposes its own connection. Each reader is closed before its method
 * returns, so the next command can run on the same connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using ELDANOR.Common;
using Utilities;

namespace UserManagement
{
    public partial class UserManagement
    {

        public string Path;
        public string PathToIniFile;
        public EventLog objEventLog;

        public bool SQLConnectionEncryption;
        public bool SQLConnectionTrustServerCertificate;

        /// <summary>
        /// Shared connection used by most of the helpers below. GetADAttributeFromDB and GetTable
        /// do not depend on it in the same way: the first opens its own connection, and the second
        /// leaves opening to the data adapter.
        /// </summary>
        public SqlConnection SQLDBConnection;
        public StreamWriter LogFile;

        public Product Product;

        /// <summary>
        /// SQL expression meant to be embedded in a query that has ConfigurationTable in scope. It
        /// reads ActivitiesCreateBeforeStart from the ActivitySettings row linked through
        /// ActivitySettings_ID. IsNull turns both a missing linked row and a null setting into 0.
        /// </summary>
        public const string ActivitiesCreateBeforeStartStr = "IsNull((Select ActivitiesCreateBeforeStart From ActivitySettings Where (ConfigurationTable.ActivitySettings_ID = ActivitySettings.ID)), 0)";
        /// <summary>
        /// Same pattern as the expression above, reading ActivitiesKeepAliveAfterEnd, with 0 when
        /// the link or value is absent.
        /// </summary>
        public const string ActivitiesKeepAliveAfterEndStr = "IsNull((Select ActivitiesKeepAliveAfterEnd From ActivitySettings Where (ConfigurationTable.ActivitySettings_ID = ActivitySettings.ID)), 0)";

        /// <summary>
        /// Static, so a single permit is shared by every instance of the class; the initial count
        /// of 1 lets only one holder through at a time.
        /// </summary>
        private static SemaphoreSlim RunIniFilesAsyncLock = new SemaphoreSlim(1);

        /// <summary>
        /// Resolves the value of one AD attribute for a user. It finds the attribute's
        /// configuration rows through the user's template, reads the configured Students column,
        /// wraps it in the pre/post text and truncates it to the attribute length. If no row
        /// qualifies, or the composed value is blank, it returns a default AD_Attribute.
        /// </summary>
        public async Task<AD_Attribute> GetADAttributeFromDB(string UserName, string ADAttribute, string ADType)
        {
            // Declared outside the loop so the reader opened in either HowToUpdate branch can be
            // closed after the switch.
            SqlDataReader StudentsTable = null;

            // Becomes false when the fallback query without the primary-template filter is used.
            // That also stops the "first found occurrence" lookup from restricting Students rows
            // to the primary template.
            bool UsePrimaryTemplate = true;
            AD_Attribute LocalGetADAttributeFromDB = new AD_Attribute();
            // Private connection, disposed when the using block ends, including on the early
            // return inside the loop.
            using (var LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync(""))
            {
                // Joins from the configuration chain to Students through PrimaryTemplateNumber. It
                // keeps rows for the requested attribute name, and only the user's rows whose
                // current template is the primary one.
                string SQLStr = @"
Select Distinct
ConfigurationTable.Template, ADAttributes_HowToUpdate_ConfigurationTable.PreDBField, ADAttributes_HowToUpdate_ConfigurationTable.DBField, ADAttributes_HowToUpdate_ConfigurationTable.PostDBField
, ADAttributes_HowToUpdate_ConfigurationTable.Append
, ADAttributes.ADAttributeName, Convert(int, ADAttributes.ADAttributeLength) As ADAttributeLength, ADAttributeTypes.ADAttributeTypeName, HowToUpdate.HowToUpdateName
From ADAttributes_HowToUpdate_ConfigurationTable
Join HowToUpdate On (ADAttributes_HowToUpdate_ConfigurationTable.HowToUpdate_ID = HowToUpdate.HowToUpdate_ID)
Join ADAttributes On (ADAttributes_HowToUpdate_ConfigurationTable.ADAttribute_ID = ADAttributes.ADAttribute_ID)
Join ADAttributeTypes On (ADAttributes.ADAttributeType_ID = ADAttributeTypes.ADAttributeType_ID)
Join ADAttributesConfigurationTable On (ADAttributesConfigurationTable.ID = ADAttributes_HowToUpdate_ConfigurationTable.ADAttributes_ID)
Join ConfigurationTable On (ConfigurationTable.ADAttributes_ID = ADAttributesConfigurationTable.ID)
Join Students On (Students.PrimaryTemplateNumber = ConfigurationTable.Number)
Where
(StudieNr = @UserName)
And (ADAttributeName  = @ADAttribute)
And (Students.TemplateNumber = Students.PrimaryTemplateNumber)
";
                // Matched case-insensitively. Any value other than user or group adds no filter,
                // so configuration rows of both kinds qualify. A null ADType throws here.
                switch (ADType.ToLower())
                {
                    case "user":
                        SQLStr += @"And (ADAttributes_HowToUpdate_ConfigurationTable.UpdateUserADAttribute = 1)
";
                        break;
                    case "group":
                        SQLStr += @"And (ADAttributes_HowToUpdate_ConfigurationTable.UpdateGroupADAttribute = 1)
";
                        break;
                }
                var myCommand = new SqlCommand(SQLStr, LocalSQLDBConnection);
                myCommand.CommandTimeout = CommandTimeOut;
                // Null arguments are sent as empty strings rather than as null parameter values.
                myCommand.Parameters.AddWithValue("@UserName", UserName ?? string.Empty);
                myCommand.Parameters.AddWithValue("@ADAttribute", ADAttribute ?? string.Empty);
                var myReader = await myCommand.ExecuteReaderAsync();
                // Fallback when the user has no row on the primary template: the same query is
                // rebuilt without that one condition, and the ADType clause is kept. The Replace
                // only works while this literal matches the text in the query above exactly,
                // including spacing.
                if (!myReader.HasRows)
                {
                    myReader.Close();
                    SQLStr = SQLStr.Replace("And (Students.TemplateNumber = Students.PrimaryTemplateNumber)", "");
                    myCommand = new SqlCommand(SQLStr, LocalSQLDBConnection);
                    myCommand.CommandTimeout = CommandTimeOut;
                    myCommand.Parameters.AddWithValue("@UserName", UserName ?? string.Empty);
                    myCommand.Parameters.AddWithValue("@ADAttribute", ADAttribute ?? string.Empty);
                    myReader = await myCommand.ExecuteReaderAsync();
                    UsePrimaryTemplate = false;
                }
                // Walks the configuration rows. The first row whose attribute type is string or
                // integer decides the result and ends the method, so rows of other types are only
                // skipped over.
                while (myReader.Read())
                {
                    string DBFieldValue = "";
                    // The "<not used>" marker means no Students column is read. DBFieldValue stays
                    // empty, and only the pre/post text can form the value.
                    if (
                    !myReader["DBField"].ToString().Equals("<not used>", StringComparison.OrdinalIgnoreCase)
                    )
                    {
                        SqlCommand StudentsCommand;
                        // The DBField value is a column name, so it is placed into the SQL text
                        // with string.Format, because identifiers cannot be passed as parameters.
                        // HowToUpdateName is compared case-insensitively.
                        switch (myReader["HowToUpdateName"].ToString().ToLower())
                        {
                            // Takes the smallest non-null distinct value in sort order. For
                            // example, if the stored values are "B" and "A", the result is "A". In
                            // primary mode, only rows where Template equals PrimaryTemplate are
                            // read.
                            case "first found occurrence":
                                if (UsePrimaryTemplate)
                                {
                                    SQLStr = string.Format("Select Distinct {0} From Students Where (StudieNr = @UserName) And ({1} Is Not Null) And (Students.Template = Students.PrimaryTemplate) Order by {2}", myReader["DBField"], myReader["DBField"], myReader["DBField"]);
                                }
                                else
                                {
                                    SQLStr = string.Format("Select Distinct {0} From Students Where (StudieNr = @UserName) And ({1} Is Not Null) Order by {2}", myReader["DBField"], myReader["DBField"], myReader["DBField"]);
                                }
                                StudentsCommand = new SqlCommand(SQLStr, LocalSQLDBConnection) { CommandTimeout = CommandTimeOut };
                                StudentsCommand.Parameters.AddWithValue("@UserName", UserName ?? string.Empty);
                                StudentsTable = await StudentsCommand.ExecuteReaderAsync();
                                if (StudentsTable.HasRows)
                                {
                                    StudentsTable.Read();
                                    DBFieldValue = StudentsTable[myReader["DBField"].ToString()].ToString();
                                }
                                break;
                            // Joins every distinct non-null value with ';' in the order the server
                            // returns them, since there is no Order By. For example, "A" and "B"
                            // build ";A;B".
                            case "concatenate all occurrences":
                                SQLStr = string.Format("Select Distinct {0} From Students Where (StudieNr = @UserName) And ({1} Is Not Null)", myReader["DBField"], myReader["DBField"]);
                                StudentsCommand = new SqlCommand(SQLStr, LocalSQLDBConnection) { CommandTimeout = CommandTimeOut };
                                StudentsCommand.Parameters.AddWithValue("@UserName", UserName ?? string.Empty);
                                StudentsTable = await StudentsCommand.ExecuteReaderAsync();
                                while (StudentsTable.Read())
                                {
                                    DBFieldValue = DBFieldValue + ";" + StudentsTable[myReader["DBField"].ToString()].ToString();
                                }
                                // Strips the leading separator, so ";A;B" becomes "A;B". An empty
                                // result stays empty.
                                if (DBFieldValue.Length > 0)
                                {
                                    DBFieldValue = DBFieldValue.Substring(1);
                                }
                                break;
                        }
                        StudentsTable.Close();
                    }
                    // Only string and integer attribute types produce a result; any other type
                    // falls through to the next configuration row.
                    switch (myReader["ADAttributeTypeName"].ToString().ToLower())
                    {
                        case "string":
                        case "integer":
                            // Composes the value as pre + value + post. For example, PreDBField
                            // "S-", value "123" and PostDBField "" give "S-123".
                            DBFieldValue = myReader["PreDBField"].ToString() + DBFieldValue + myReader["PostDBField"].ToString();
                            // An attribute length of 0 means no limit. Otherwise the value is cut
                            // to the smaller of the limit and its own length, so a limit of 4
                            // turns "S-123" into "S-12", and a limit of 10 leaves it unchanged.
                            if ((int)myReader["ADAttributeLength"] != 0)
                            {
                                DBFieldValue = DBFieldValue.Substring(0, (int)myReader["ADAttributeLength"] > DBFieldValue.Length ? DBFieldValue.Length : (int)myReader["ADAttributeLength"]);
                            }
                            // A blank composed value leaves the default AD_Attribute in place, and
                            // it is still returned below.
                            if (!String.IsNullOrWhiteSpace(DBFieldValue))
                            {
                                LocalGetADAttributeFromDB = new AD_Attribute
                                {
                                    Name = myReader["ADAttributeName"].ToString(),
                                    Value = DBFieldValue,
                                    DBField = myReader["DBField"].ToString(),
                                    Append = (bool)myReader["Append"]
                                };
                            }
                            // Returning here means later configuration rows for the same attribute
                            // are never considered.
                            myReader.Close();
                            return LocalGetADAttributeFromDB;
                    }
                }
                myReader.Close();
            }
            return LocalGetADAttributeFromDB;
        }

        /// <summary>
        /// Reports whether the given template's configuration has the named attribute enabled for
        /// the given type. It runs on the shared connection, and the Top 1 query only needs to
        /// return any row. ADType follows the same rules as in GetADAttributeFromDB.
        /// </summary>
        public async Task<bool> CheckIfADAttributeIsUsedOnTemplate(string Template, string ADAttribute, string ADType)
        {
            bool Result = false;
            string SQLStr = @"
Select Top 1 ConfigurationTable.Number
From ADAttributes_HowToUpdate_ConfigurationTable
Join HowToUpdate On (ADAttributes_HowToUpdate_ConfigurationTable.HowToUpdate_ID = HowToUpdate.HowToUpdate_ID)
Join ADAttributes On (ADAttributes_HowToUpdate_ConfigurationTable.ADAttribute_ID = ADAttributes.ADAttribute_ID)
Join ADAttributeTypes On (ADAttributes.ADAttributeType_ID = ADAttributeTypes.ADAttributeType_ID)
Join ADAttributesConfigurationTable On (ADAttributesConfigurationTable.ID = ADAttributes_HowToUpdate_ConfigurationTable.ADAttributes_ID)
Join ConfigurationTable On (ConfigurationTable.ADAttributes_ID = ADAttributesConfigurationTable.ID)
Where
(ConfigurationTable.Template = @Template)
And (ADAttributeName  = @ADAttribute)
";
            switch (ADType.ToLower())
            {
                case "user":
                    SQLStr += @"And (ADAttributes_HowToUpdate_ConfigurationTable.UpdateUserADAttribute = 1)
";
                    break;
                case "group":
                    SQLStr += @"And (ADAttributes_HowToUpdate_ConfigurationTable.UpdateGroupADAttribute = 1)
";
                    break;
            }
            var myCommand = new SqlCommand(SQLStr, SQLDBConnection);
            myCommand.CommandTimeout = CommandTimeOut;
            myCommand.Parameters.AddWithValue("@Template", Template ?? string.Empty);
            myCommand.Parameters.AddWithValue("@ADAttribute", ADAttribute ?? string.Empty);
            var myReader = await myCommand.ExecuteReaderAsync();
            if (myReader.HasRows)
            {
                Result = true;
            }
            myReader.Close();
            return Result;
        }

        /// <summary>
        /// Runs a statement that returns no rows on the shared connection. The timeout is in
        /// seconds and defaults to 1800; this parameter shadows the class's CommandTimeOut value. A
        /// SqlParameter can belong to only one command's collection at a time, so each call needs
        /// fresh parameter objects.
        /// </summary>
        public async Task SQLCommandAsync(string SQLStr, int CommandTimeOut = 1800, List<SqlParameter> parameters = null)
        {
            using (var SQLCmd = new SqlCommand(SQLStr, SQLDBConnection) { CommandTimeout = CommandTimeOut })
            {
                if (parameters != null)
                {
                    foreach (SqlParameter p in parameters)
                    {
                        SQLCmd.Parameters.Add(p);
                    }
                }
                await SQLCmd.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Finds tables whose name matches case-insensitively and drops each one. The name found is
        /// bracket-quoted into dynamic SQL, because DROP TABLE cannot take a parameter. With no
        /// match, the cursor is empty and nothing happens.
        /// </summary>
        public async Task DeleteTable(string TableName)
        {
            await SQLCommandAsync(@"
Declare @sql nvarchar(max)
Declare @TABLE_NAME nvarchar(max)

Declare Fields_Cursor CURSOR LOCAL FAST_FORWARD For
SELECT TABLE_NAME
FROM INFORMATION_SCHEMA.TABLES
WHERE
(Lower(TABLE_NAME) = Lower(@TableNameValue))
OPEN Fields_Cursor
FETCH NEXT FROM Fields_Cursor INTO @TABLE_NAME
While @@FETCH_STATUS = 0
BEGIN
	set @sql = N'Drop Table [' + @TABLE_NAME + ']'
	exec sp_executesql @sql
FETCH NEXT FROM Fields_Cursor INTO @TABLE_NAME
End
CLOSE Fields_Cursor
DEALLOCATE Fields_Cursor
", 1800, new List<SqlParameter> { new SqlParameter("@TableNameValue", TableName ?? string.Empty) });
        }

        /// <summary>
        /// Drops every statistics object that covers the named column. OBJECT_ID resolves the table
        /// name; an unknown table yields null, so the cursor returns no rows. Each drop names the
        /// table under the dbo schema.
        /// </summary>
        public async Task DeleteStatisticsFromTable(string TableName, string ColumnName)
        {
            await SQLCommandAsync(@"
Declare @TableName NvarChar(1000) = @TableNameValue
Declare @sql nvarchar(max) = ''
declare @IndexName nvarchar(max) = ''

DECLARE @MainStudents_Cursor CURSOR 
Declare Fields_Cursor CURSOR LOCAL FAST_FORWARD For  
SELECT Distinct sys.stats.Name
FROM sys.tables
JOIN SYS.columns ON sys.tables.object_id = SYS.columns.object_id
Join sys.stats On sys.stats.object_id = sys.tables.object_id
Join sys.stats_columns On sys.stats_columns.object_id = sys.stats.object_id 
	And sys.stats_columns.stats_id = sys.stats.stats_id
	And sys.stats_columns.column_id = SYS.columns.column_id

WHERE 
sys.tables.object_id = OBJECT_ID(@TableName)
And SYS.columns.name = @ColumnNameValue
Order by sys.stats.name
OPEN Fields_Cursor 
FETCH NEXT FROM Fields_Cursor INTO @IndexName
While @@FETCH_STATUS = 0
BEGIN
    Set @sql = N'DROP STATISTICS [dbo].[' + @TableName + '].[' + @IndexName + ']'
    Exec sp_executesql @sql
FETCH NEXT FROM Fields_Cursor INTO @IndexName
End
CLOSE Fields_Cursor
DEALLOCATE Fields_Cursor
", 1800, new List<SqlParameter>
            {
                new SqlParameter("@TableNameValue", TableName ?? string.Empty),
                new SqlParameter("@ColumnNameValue", ColumnName ?? string.Empty)
            });
        }

        /// <summary>
        /// The 'U' type restricts OBJECT_ID to user tables, and the name may be schema-qualified.
        /// The schema join does not filter anything, because its condition is commented out.
        /// </summary>
        public async Task<bool> DoesTableExist(string TableName)
        {
            var myCommand = new SqlCommand(@"
SELECT Top 1 sys.tables.name
FROM sys.tables
Join sys.schemas On sys.schemas.schema_id = sys.tables.schema_id
WHERE
object_id = OBJECT_ID(@TableNameValue, 'U')
--And Lower(sys.schemas.name) = 'dbo'
", SQLDBConnection) { CommandTimeout = CommandTimeOut };
            myCommand.Parameters.AddWithValue("@TableNameValue", TableName ?? string.Empty);
            var myReader = await myCommand.ExecuteReaderAsync();
            if (!myReader.HasRows)
            {
                myReader.Close();
                return false;
            }
            myReader.Close();
            return true;
        }

        /// <summary>
        /// Both names are compared case-insensitively across INFORMATION_SCHEMA.COLUMNS, so a
        /// same-named table in any schema counts.
        /// </summary>
        public async Task<bool> DoesColumnExistInTableAsync(string TableName, string ColumnName)
        {
            var myCommand = new SqlCommand(@"
Select COLUMN_NAME
From INFORMATION_SCHEMA.COLUMNS
Where
(Lower(TABLE_NAME) = Lower(@TableNameValue))
And(Lower(COLUMN_NAME) = Lower(@ColumnNameValue))
", SQLDBConnection) { CommandTimeout = CommandTimeOut };
            myCommand.Parameters.AddWithValue("@TableNameValue", TableName ?? string.Empty);
            myCommand.Parameters.AddWithValue("@ColumnNameValue", ColumnName ?? string.Empty);
            var myReader = await myCommand.ExecuteReaderAsync();
            if (myReader.HasRows)
            {
                myReader.Close();
                return true;
            }
            myReader.Close();
            return false;
        }

        /// <summary>
        /// The 'P' type matches only SQL stored procedures.
        /// </summary>
        public async Task<bool> DoesStoredProcedureExistAsync(string StoredProcedureName)
        {
            var myCommand = new SqlCommand(@"SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(@ObjectName, 'P')", SQLDBConnection);
            myCommand.Parameters.AddWithValue("@ObjectName", StoredProcedureName ?? string.Empty);
            var myReader = await myCommand.ExecuteReaderAsync();
            if (!myReader.HasRows)
            {
                myReader.Close();
                return false;
            }
            myReader.Close();
            return true;
        }

        public async Task<bool> DoesIndexExist(string IndexName, string TableName)
        {
            var myCommand = new SqlCommand(@"
Declare @TableName NvarChar(1000) = (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE (Lower(TABLE_NAME) = Lower(@TableNameValue)))
SELECT * FROM sys.indexes WHERE Lower(name) = Lower(@IndexNameValue) AND object_id = OBJECT_ID(@TableName)
", SQLDBConnection);
            myCommand.Parameters.AddWithValue("@TableNameValue", TableName ?? string.Empty);
            myCommand.Parameters.AddWithValue("@IndexNameValue", IndexName ?? string.Empty);
            var myReader = await myCommand.ExecuteReaderAsync();
            if (!myReader.HasRows)
            {
                myReader.Close();
                return false;
            }
            myReader.Close();
            return true;
        }

        /// <summary>
        /// Drops every index on the table except primary-key indexes and heap entries, which are
        /// excluded by the cursor query. The table name is first resolved case-insensitively, and
        /// each drop names it under dbo.
        /// </summary>
        public async Task DeleteAllIndexesFromTable(string TableName)
        {
            await SQLCommandAsync(@"
Declare @TableName NvarChar(1000) = (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE (Lower(TABLE_NAME) = Lower(@TableNameValue)))

declare @IndexName sysname
Declare @sql nvarchar(max) = ''
       
DECLARE @MainStudents_Cursor CURSOR 
Declare Fields_Cursor CURSOR LOCAL FAST_FORWARD For  
Select sys.[indexes].[name] 
FROM sys.[tables]
JOIN sys.[indexes] On sys.[tables].[object_id] = sys.[indexes].[object_id] 
WHERE 
(sys.[tables].[is_ms_shipped] = 0)
And (sys.[indexes].[type_desc] <> 'HEAP')
And (sys.[tables].[name] = @TableName) 
And (sys.[indexes].is_primary_key = 'False') 
Order By sys.[indexes].[name]
OPEN Fields_Cursor 
FETCH NEXT FROM Fields_Cursor INTO @IndexName
While @@FETCH_STATUS = 0
BEGIN
    Set @sql = N'drop index [' + @IndexName + '] On [dbo].[' + @TableName + ']'
    Exec sp_executesql @sql
FETCH NEXT FROM Fields_Cursor INTO @IndexName
End
CLOSE Fields_Cursor
DEALLOCATE Fields_Cursor
", 1800, new List<SqlParameter> { new SqlParameter("@TableNameValue", TableName ?? string.Empty) });
        }

        /// <summary>
        /// The table name is concatenated directly into the SQL text, so it must be a valid table
        /// expression. Top 1 is enough to tell an empty table from a non-empty one.
        /// </summary>
        public async Task<bool> DoesTableHaveRows(string Tablename)
        {
            var myReader = await new SqlCommand(@"Select Top 1 * From " + Tablename, SQLDBConnection) { CommandTimeout = CommandTimeOut }.ExecuteReaderAsync();
            if (myReader.HasRows)
            {
                myReader.Close();
                return true;
            }
            myReader.Close();
            return false;
        }

        /// <summary>
        /// The 'V' type matches only views.
        /// </summary>
        public async Task<bool> DoesViewExistAsync(string ViewName)
        {
            var myCommand = new SqlCommand(@"SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(@ObjectName, 'V')", SQLDBConnection);
            myCommand.Parameters.AddWithValue("@ObjectName", ViewName ?? string.Empty);
            var myReader = await myCommand.ExecuteReaderAsync();
            if (!myReader.HasRows)
            {
                myReader.Close();
                return false;
            }
            myReader.Close();
            return true;
        }

        /// <summary>
        /// Drops the foreign keys declared on this table, that is, the ones where it is the
        /// referencing table, one by one in name order. The table name is resolved
        /// case-insensitively first.
        /// </summary>
        public async Task DeleteAllForeignKeyConstraintsFromTable(string TableName)
        {
            await SQLCommandAsync(@"
Declare @TableName NvarChar(1000) = (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE (Lower(TABLE_NAME) = Lower(@TableNameValue)))

declare @ConstraintName sysname
Declare @sql nvarchar(max) = ''
       
DECLARE @MainStudents_Cursor CURSOR 
Declare Fields_Cursor CURSOR LOCAL FAST_FORWARD For  
Select INFORMATION_SCHEMA.TABLE_CONSTRAINTS.CONSTRAINT_NAME 
From INFORMATION_SCHEMA.TABLE_CONSTRAINTS 
Where
INFORMATION_SCHEMA.TABLE_CONSTRAINTS.CONSTRAINT_TYPE = 'FOREIGN KEY'
And INFORMATION_SCHEMA.TABLE_CONSTRAINTS.TABLE_NAME = @TableName
Order By INFORMATION_SCHEMA.TABLE_CONSTRAINTS.CONSTRAINT_NAME
OPEN Fields_Cursor 
FETCH NEXT FROM Fields_Cursor INTO @ConstraintName
While @@FETCH_STATUS = 0
BEGIN
    Set @sql = N'alter table [' + @TableName + '] drop constraint [' + @ConstraintName + ']'
    Exec sp_executesql @sql
FETCH NEXT FROM Fields_Cursor INTO @ConstraintName
End
CLOSE Fields_Cursor
DEALLOCATE Fields_Cursor
", 1800, new List<SqlParameter> { new SqlParameter("@TableNameValue", TableName ?? string.Empty) });
        }

        /// <summary>
        /// The 'TF' type matches only table-valued functions; scalar and inline functions have
        /// other type codes and are reported as absent.
        /// </summary>
        public async Task<bool> DoesUserDefinedFunctionExistAsync(string FunctionName)
        {
            var myCommand = new SqlCommand(@"SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(@ObjectName, 'TF')", SQLDBConnection);
            myCommand.Parameters.AddWithValue("@ObjectName", FunctionName ?? string.Empty);
            var myReader = await myCommand.ExecuteReaderAsync();
            if (!myReader.HasRows)
            {
                myReader.Close();
                return false;
            }
            myReader.Close();
            return true;
        }

        /// <summary>
        /// The 'UQ' type matches only unique constraints.
        /// </summary>
        public async Task<bool> DoesUniqueConstraintExistAsync(string ConstraintName)
        {
            var myCommand = new SqlCommand(@"SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(@ObjectName, 'UQ')", SQLDBConnection);
            myCommand.Parameters.AddWithValue("@ObjectName", ConstraintName ?? string.Empty);
            var myReader = await myCommand.ExecuteReaderAsync();
            if (!myReader.HasRows)
            {
                myReader.Close();
                return false;
            }
            myReader.Close();
            return true;
        }

        /// <summary>
        /// The 'TR' type matches only triggers.
        /// </summary>
        public async Task<bool> DoesTriggerExistAsync(string TriggerName)
        {
            var myCommand = new SqlCommand(@"SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(@ObjectName, 'TR')", SQLDBConnection);
            myCommand.Parameters.AddWithValue("@ObjectName", TriggerName ?? string.Empty);
            var myReader = await myCommand.ExecuteReaderAsync();
            if (!myReader.HasRows)
            {
                myReader.Close();
                return false;
            }
            myReader.Close();
            return true;
        }

        /// <summary>
        /// Builds an empty, typed DataTable shaped like the table's non-identity columns. The first
        /// result set is a Top 0 select that supplies the column types. The second lists column
        /// metadata used to set DefaultValue and MaxLength. This runs synchronously;
        /// SqlDataAdapter.Fill opens a closed connection itself and closes it again afterwards.
        /// </summary>
        public DataTable GetTable(string TableName, string[] ExcludedColumns = null)
        {
            // Replaced with an empty array so the Contains checks below need no null test.
            if (ExcludedColumns == null)
            {
                ExcludedColumns = Array.Empty<string>();
            }
            // COALESCE prepends a comma only once @Names already holds something, so columns A and
            // B become "[A], [B]". Identity columns are filtered out of both queries, so they
            // never appear in the returned table.
            var cmdExcl = new SqlCommand(@"
DECLARE @Names VARCHAR(Max) 
SELECT @Names = COALESCE(@Names + ', ', '') + '[' + COLUMN_NAME + ']'
From INFORMATION_SCHEMA.COLUMNS
Where
TABLE_NAME = @TableNameValue 
And COLUMN_NAME Not In (
	select sys.syscolumns.name
	from sys.sysobjects
	Join sys.syscolumns on sys.sysobjects.id = sys.syscolumns.id
	where
	columnproperty(sys.sysobjects.id, sys.syscolumns.name, 'isIdentity') = 1
	and objectproperty(sys.sysobjects.id, 'isTable') = 1
	And (sys.sysobjects.name = @TableNameValue)
	And sys.sysobjects.name In (
		SELECT TABLE_NAME
		FROM INFORMATION_SCHEMA.TABLES
		WHERE 
		(TABLE_TYPE = 'BASE TABLE')
		And (IDENT_SEED(TABLE_NAME) Is Not Null)
		And (Lower(TABLE_NAME) = Lower(@TableNameValue)) 
	)
)
Order By ORDINAL_POSITION

Declare @SelectSql nvarchar(max) = 'Select Top 0 ' + @Names + ' From ' + QUOTENAME(@TableNameValue)
Exec(@SelectSql)


Select COLUMN_NAME, COLUMN_DEFAULT, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH
From INFORMATION_SCHEMA.COLUMNS
Where
TABLE_NAME = @TableNameValue 
And COLUMN_NAME Not In (
	select sys.syscolumns.name
	from sys.sysobjects
	Join sys.syscolumns on sys.sysobjects.id = sys.syscolumns.id
	where
	columnproperty(sys.sysobjects.id, sys.syscolumns.name, 'isIdentity') = 1
	and objectproperty(sys.sysobjects.id, 'isTable') = 1
	And (sys.sysobjects.name = @TableNameValue)
	And sys.sysobjects.name In (
		SELECT TABLE_NAME
		FROM INFORMATION_SCHEMA.TABLES
		WHERE 
		(TABLE_TYPE = 'BASE TABLE')
		And (IDENT_SEED(TABLE_NAME) Is Not Null)
		And (Lower(TABLE_NAME) = Lower(@TableNameValue)) 
	)
)
Order By ORDINAL_POSITION
", SQLDBConnection);
            cmdExcl.Parameters.AddWithValue("@TableNameValue", TableName ?? string.Empty);
            var adapter = new SqlDataAdapter(cmdExcl);
            DataSet ds = new DataSet();
            adapter.Fill(ds);
            var columns = new List<string>();
            // Excluded column names are matched case-insensitively.
            foreach (DataColumn column in ds.Tables[0].Columns)
            {
                if (!ExcludedColumns.Contains(column.ColumnName, StringComparer.OrdinalIgnoreCase))
                {
                    columns.Add(column.ColumnName);
                }
            }
            // ToTable with distinct set to false keeps the (empty) rows and projects only the
            // listed columns, in the listed order.
            var Table = ds.Tables[0].DefaultView.ToTable(false, columns.ToArray()).Copy();
            // The second result set holds one metadata row per non-identity column, in ordinal
            // order.
            foreach (DataRow Row in ds.Tables[1].Rows)
            {
                if (!ExcludedColumns.Contains(Row["COLUMN_NAME"].ToString(), StringComparer.OrdinalIgnoreCase))
                {
                    var Column = Table.Columns[Row["COLUMN_NAME"].ToString()];
                    // SQL Server reports defaults as text wrapped in parentheses; the branches
                    // below strip that wrapping according to the column's .NET type.
                    if (Row["COLUMN_DEFAULT"] != DBNull.Value)
                    {
                        if (Column.DataType == typeof(bool))
                        {
                            // Bit defaults are recognised only in these four spellings. Any other
                            // default leaves DefaultValue unset.
                            switch (Row["COLUMN_DEFAULT"].ToString().ToLower())
                            {
                                case "('false')":
                                case "((0))":
                                    Column.DefaultValue = false;
                                    break;
                                case "('true')":
                                case "((1))":
                                    Column.DefaultValue = true;
                                    break;
                            }
                        }
                        else if (Column.DataType == typeof(int))
                        {
                            // Numeric defaults arrive as "((5))", which becomes "5"; a default
                            // without double parentheses is assigned as the raw text.
                            if (Row["COLUMN_DEFAULT"].ToString().Contains("(("))
                            {
                                Column.DefaultValue = Row["COLUMN_DEFAULT"].ToString().Replace("((", "").Replace("))", "");
                            }
                            else
                            {
                                Column.DefaultValue = Row["COLUMN_DEFAULT"];
                            }
                        }
                        else if (Column.DataType == typeof(string))
                        {
                            // Unwraps string defaults. "(N'abc')" loses 3 leading and 2 trailing
                            // characters, giving "abc". "('abc')" loses 2 and 2, also giving
                            // "abc". Anything else, such as "(x)", loses one character at each
                            // end, giving "x".
                            var Value = Row["COLUMN_DEFAULT"].ToString();
                            if (Value.StartsWith("(N'"))
                            {
                                Value = Value.Remove(0, 3);
                                Value = Value.Remove(Value.Length - 2, 2);
                            }
                            else if (Value.StartsWith("('"))
                            {
                                Value = Value.Remove(0, 2);
                                Value = Value.Remove(Value.Length - 2, 2);
                            }
                            else
                            {
                                Value = Value.Remove(0, 1);
                                Value = Value.Remove(Value.Length - 1, 1);
                            }
                            Column.DefaultValue = Value;
                        }
                    }
                    // Only string columns get a length. For nvarchar(max) the metadata reports -1,
                    // which DataColumn.MaxLength treats as no limit.
                    if (Row["CHARACTER_MAXIMUM_LENGTH"] != DBNull.Value && Column.DataType == typeof(string))
                    {
                        Column.MaxLength = (int)Row["CHARACTER_MAXIMUM_LENGTH"];
                    }
                }
            }
            return Table;
        }

        /// <summary>
        /// Returns the column names in ordinal order. A table with no columns found, including a
        /// wrong name, raises an exception instead of returning an empty array.
        /// </summary>
        public async Task<string[]> GetTableFieldNamesAsync(string TableName)
        {
            var myCommand = new SqlCommand(@"
select column_name
from INFORMATION_SCHEMA.COLUMNS
where table_name = @TableNameValue 
order by ordinal_position 
", SQLDBConnection) { CommandTimeout = CommandTimeOut };
            myCommand.Parameters.AddWithValue("@TableNameValue", TableName ?? string.Empty);
            var myReader = await myCommand.ExecuteReaderAsync();
            if (!myReader.HasRows)
            {
                myReader.Close();
                throw new Exception("Error getting table columns from " + TableName);
            }
            List<string> FieldList = new List<string>();
            while (myReader.Read())
            {
                FieldList.Add(myReader["column_name"].ToString());
            }
            myReader.Close();
            return FieldList.ToArray();
        }

        /// <summary>
        /// Generic convenience overload that passes typeof(T) and false to the Type-based
        /// CreateTable.
        /// </summary>
        public async Task CreateTable<T>(string TableName)
        {
            await CreateTable(typeof(T), TableName, false);
        }
    }
}
