/*
 * Builds and runs a drop-and-create script that turns the public properties of a .NET type into a
 * SQL Server table, and records each table name in TablesCreated so the script runs at most once
 * per name. Properties whose type is in the System namespace, other than List<> and IList<>, get a
 * column typed by ConvertDotNetTypeToSQLType. Enum properties become int columns, and any other
 * property is skipped. A DB field attribute, when present, can rename the column, set its length
 * and make it not nullable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace UserManagement
{
    public partial class UserManagement
    {
        public async Task CreateTable(Type type, string TableName, bool AddID = false)
        {
            // A name already in TablesCreated returns at once, so a repeated call on this instance
            // does not drop a table it has already built. The name is added only after the script
            // has run without throwing.
            if (TablesCreated.Contains(TableName)) return;

            // Only the existence check binds the name as a parameter. DROP and CREATE splice
            // TableName straight into the text, so it must already be a usable table identifier.
            // With AddID an identity column ID starting at 1 comes first.
            var SQLStr = "\r\n" +
                "IF EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE (TABLE_NAME = @TableName))\r\n" +
                "    Drop Table " + TableName + "\r\n" +
                "\r\n" +
                "Create Table dbo." + TableName + " (\r\n" +
                (AddID ? "ID Int Not Null Primary Key NonClustered IDENTITY (1,1)," : "") +
                "\r\n";
            var FieldList = new StringBuilder();
            foreach (var objectType in type.GetProperties())
            {
                var FieldLength = 100;
                // The attribute is looked up before the type test, so both the System branch and
                // the enum branch can read it.
                var dbFieldAttribute = ELDANOR.Data.Controllers.EnumHelper.GetDBFieldAttribute(objectType);
                if (objectType.PropertyType.Namespace == "System" &&
                    (!objectType.PropertyType.IsGenericType ||
                     (objectType.PropertyType.GetGenericTypeDefinition() != typeof(List<>) &&
                      objectType.PropertyType.GetGenericTypeDefinition() != typeof(IList<>))))
                {
                    if (dbFieldAttribute != null)
                    {
                        FieldLength = dbFieldAttribute.FieldLength;
                        // An attribute length of int.MaxValue becomes -1 and 0 becomes the default
                        // 100. Any other value, such as 4000, passes through unchanged.
                        if (dbFieldAttribute.FieldLength == int.MaxValue)
                        {
                            FieldLength = -1;
                        }
                        else if (dbFieldAttribute.FieldLength == 0)
                        {
                            FieldLength = 100;
                        }
                        var FieldName = string.IsNullOrWhiteSpace(dbFieldAttribute.FieldName)
                            ? objectType.Name
                            : dbFieldAttribute.FieldName;
                        FieldList.AppendLine("[" + FieldName + "] " + ConvertDotNetTypeToSQLType(objectType.PropertyType, !dbFieldAttribute.AllowNull, FieldLength) + ",");
                    }
                    else
                    {
                        // Without an attribute, the column takes the property name, length 100 and
                        // false as the second argument. The attribute path passes !AllowNull there
                        // instead.
                        FieldList.AppendLine("[" + objectType.Name + "] " + ConvertDotNetTypeToSQLType(objectType.PropertyType, false, FieldLength) + ",");
                    }
                }
                else if (objectType.PropertyType.IsEnum)
                {
                    // An enum column gets "not null" only when an attribute exists with AllowNull
                    // false. Otherwise it stays nullable.
                    FieldList.AppendLine("[" + objectType.Name + "] int " + ((dbFieldAttribute != null && !dbFieldAttribute.AllowNull) ? "not null" : "") + ",");
                }
            }
            SQLStr += FieldList.ToString() + ")\r\n";
            var LocalSQLCommand = new SqlCommand(SQLStr, SQLDBConnection) {CommandTimeout = CommandTimeOut};
            LocalSQLCommand.Parameters.AddWithValue("@TableName", TableName ?? "");
            await LocalSQLCommand.ExecuteNonQueryAsync();
            TablesCreated.Add(TableName);
        }
    }
}
