/*
 * Records one login attempt per call as a row in User_Login_Log, with the user name, domain,
 * remote IP and success flag, using an open connection supplied by the caller.
 */
using System.Data;
using System.Data.Common;

namespace ELDANOR.Data.Controllers
{
    public static class Log
    {
        public static void AddUserLoginLog(DbConnection localSqlConnection, string username, string userDomain, string remoteIp, bool success)
        {
            // Only the username goes through InjectProtect; domain and IP are bound as parameters
            // exactly as given.
            SqlHandler.InjectProtect(ref username);
            var cmd = localSqlConnection.CreateCommand();
            cmd.CommandText = @"
Insert Into User_Login_Log (UserName, Domain, IP, Success) 
Values(@username, @userDomain, @remoteIp, @success)
";
            cmd.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter
            {
                ParameterName = "@username",
                Value = username,
                SqlDbType = SqlDbType.NVarChar
            });
            cmd.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter
            {
                ParameterName = "@userDomain",
                Value = userDomain,
                SqlDbType = SqlDbType.NVarChar
            });
            cmd.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter
            {
                ParameterName = "@remoteIp",
                Value = remoteIp,
                SqlDbType = SqlDbType.NVarChar
            });
            // The bool is sent as a SQL bit: 1 for a successful login and 0 for a failed one.
            cmd.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter
            {
                ParameterName = "@success",
                Value = success,
                SqlDbType = SqlDbType.Bit
            });
            cmd.ExecuteNonQuery();
        }
    }
}
