/*
 * Turns a List<T> of IDs into a one-column DataTable whose column is named ID. The table is either
 * wrapped in a structured SqlParameter or paired with the name of the matching SQLTypes value. The
 * type name follows the element type: int maps to Integer and string to NVarChar.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ELDANOR.Common.SQL;

namespace ELDANOR.Data.Controllers
{
    public static class SQL
    {
        /// <summary>
        /// Any type other than string, not only int, yields Integer.
        /// </summary>
        private static SQLTypes GetSQLType(Type type)
        {
            var sqlType = SQLTypes.Integer;
            if (type == typeof(int))
            {
                sqlType = SQLTypes.Integer;
            }
            else if (type == typeof(string))
            {
                sqlType = SQLTypes.NVarChar;
            }
            return sqlType;
        }

        public static KeyValuePair<string, DataTable> ConvertToKeyValuePair<T>(List<T> IDs)
        {
            return ConvertToKeyValuePair(ConvertToDatatable(IDs), GetSQLType(typeof(T)));
        }

        public static DataTable ConvertToDatatable<T>(List<T> IDs)
        {
            var idsTable = new DataTable();
            idsTable.Columns.Add("ID", typeof(T));
            foreach (var id in IDs)
            {
                idsTable.Rows.Add(id);
            }
            return idsTable;
        }

        public static KeyValuePair<string, DataTable> ConvertToKeyValuePair(DataTable IDs, SQLTypes SQLTypes)
        {
            // The key is the enum member name, the same text ConvertToSQLParameter uses as the
            // table type name.
            return new KeyValuePair<string, DataTable>(SQLTypes.ToString(), IDs);
        }

        public static Microsoft.Data.SqlClient.SqlParameter ConvertToSQLParameter<T>(List<T> IDs, string ParameterName)
        {
            var parameter = new Microsoft.Data.SqlClient.SqlParameter
            {
                ParameterName = ParameterName,
                SqlDbType = SqlDbType.Structured,
                Value = ConvertToDatatable(IDs)
            };

            // TypeName is set only for List<int> or List<string>; lists of any other element type
            // leave it unset.
            if (IDs.GetType() == typeof(List<int>))
            {
                parameter.TypeName = SQLTypes.Integer.ToString();
            }
            else if (IDs.GetType() == typeof(List<string>))
            {
                parameter.TypeName = SQLTypes.NVarChar.ToString();
            }
            return parameter;
        }
    }
}
