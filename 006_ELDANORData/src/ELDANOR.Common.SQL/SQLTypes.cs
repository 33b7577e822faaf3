// ELDANOR.Common.SQL.SQLTypes: the project's own list of the SQL Server table types (dbo.ELDANORIntID, dbo.ELDANORStringID)
// that SQL.cs passes as table-valued-parameter TypeName; written from SQL.cs and SqlHandler.GetExecutableSql.
namespace ELDANOR.Common.SQL
{
    public sealed class SQLTypes
    {
        public static readonly SQLTypes Integer = new SQLTypes("ELDANORIntID");
        public static readonly SQLTypes NVarChar = new SQLTypes("ELDANORStringID");

        private readonly string typeName;

        /// <summary>
        /// The private constructor keeps the set to these two, and ToString yields the name used as
        /// TypeName.
        /// </summary>
        private SQLTypes(string typeName) => this.typeName = typeName;

        public override string ToString() => typeName;
    }
}
