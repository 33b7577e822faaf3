/*
 * Database engines numbered from 1, so the default zero names none.
 */
namespace ELDANOR.Common
{
    public enum DatabaseType
    {
        MSSQL = 1,
        MySQL = 2,
        Oracle = 3
    }
}
