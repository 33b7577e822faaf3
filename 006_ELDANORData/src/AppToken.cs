/*
 * Stores and queries per-device app access tokens in the AppTokens table using the caller's
 * connection, which must already be open; the caller also decides when to dispose it. Each method
 * builds one parameterized command on that connection and runs it at once. Saving replaces a
 * user's token for one device. The other methods refresh the version stamp, delete by token or by
 * user, or report whether a token is still on record for a user.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Data.Common;
using System.Data;
using ELDANOR.Data.Models.Helpers;

namespace ELDANOR.Data.Controllers;

public static class AppToken
{
    /// <summary>
    ///     Save access token in DB for later referance
    /// </summary>
    public static void SaveAccessToken(DbConnection localSqlConnection, string username, string token,
        string uniqueDeviceId, string deviceName, DateTime expiration, int deviceType, string appVersion = null)
    {
        var command = localSqlConnection.CreateCommand();
        // The batch first deletes any row for the same device and username and then inserts the
        // new one, so repeated saves from one device leave one row for that pair. @GetDate is the
        // current UTC time shifted by the offset string from DateTimeHelper and is written as
        // LastUpdated, while ExpirationDate is stored as the caller passed it.
        command.CommandText = @$"
Declare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), '{DateTimeHelper.GetTimeZoneOffsetAsString()}')

Delete AppTokens
WHERE
AppTokens.DeviceId = @deviceId
AND AppTokens.UserName = @username

INSERT INTO AppTokens(UserName, Token, DeviceId, DeviceName, ExpirationDate, LastUpdated, DeviceType, AppVersion)
VALUES (@username, @token, @deviceId, @deviceName, @expiration, @GetDate, @deviceType, @appVersion)
";

        command.Parameters.Add(new SqlParameter
        {
            ParameterName = "@username",
            Value = username,
            SqlDbType = SqlDbType.NVarChar
        });
        command.Parameters.Add(new SqlParameter
        {
            ParameterName = "@token",
            Value = token,
            SqlDbType = SqlDbType.NVarChar
        });
        command.Parameters.Add(new SqlParameter
        {
            ParameterName = "@deviceId",
            Value = uniqueDeviceId,
            SqlDbType = SqlDbType.NVarChar
        });
        command.Parameters.Add(new SqlParameter
        {
            ParameterName = "@deviceName",
            Value = deviceName,
            SqlDbType = SqlDbType.NVarChar
        });
        command.Parameters.Add(new SqlParameter
        {
            ParameterName = "@expiration",
            Value = expiration,
            SqlDbType = SqlDbType.DateTime2
        });
        command.Parameters.Add(new SqlParameter
        {
            ParameterName = "@deviceType",
            Value = deviceType,
            SqlDbType = SqlDbType.Int
        });
        // A null appVersion, the default, is sent as DBNull so AppVersion is stored as SQL NULL.
        command.Parameters.Add(new SqlParameter
        {
            ParameterName = "@appVersion",
            Value = (object)appVersion ?? DBNull.Value,
            SqlDbType = SqlDbType.NVarChar
        });
        command.ExecuteNonQuery();
    }

    public static void UpdateAppVersion(DbConnection localSqlConnection, string token, string appVersion)
    {
        var command = localSqlConnection.CreateCommand();
        // Updates every AppTokens row with this token, whatever its user or device, and refreshes
        // LastUpdated with the same offset-shifted UTC time as SaveAccessToken; an unknown token
        // changes zero rows without error.
        command.CommandText = @$"
Declare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), '{DateTimeHelper.GetTimeZoneOffsetAsString()}')

UPDATE AppTokens SET AppVersion = @appVersion, LastUpdated = @GetDate WHERE Token = @token
";
        command.Parameters.Add(new SqlParameter
        {
            ParameterName = "@token",
            Value = token,
            SqlDbType = SqlDbType.NVarChar
        });
        command.Parameters.Add(new SqlParameter
        {
            ParameterName = "@appVersion",
            Value = appVersion,
            SqlDbType = SqlDbType.NVarChar
        });
        command.ExecuteNonQuery();
    }

    /// <summary>
    ///     Delete AccessToken from DB
    /// </summary>
    public static void DeleteAccessToken(DbConnection localSqlConnection, string token, string username)
    {
        var command = localSqlConnection.CreateCommand();
        // A row is removed only when both token and username match, so a token presented under a
        // different username deletes nothing.
        command.CommandText = @"
DELETE FROM AppTokens 
WHERE AppTokens.Token = @token 
AND AppTokens.UserName = @username
";

        command.Parameters.Add(new SqlParameter
        {
            ParameterName = "@token",
            Value = token,
            SqlDbType = SqlDbType.NVarChar
        });
        command.Parameters.Add(new SqlParameter
        {
            ParameterName = "@username",
            Value = username,
            SqlDbType = SqlDbType.NVarChar
        });
        command.ExecuteNonQuery();
    }

    public static void DeleteAllTokensForUser(DbConnection localSqlConnection, string username)
    {
        var command = localSqlConnection.CreateCommand();
        // Deletes the user's tokens on every device; a user with no rows is not an error.
        command.CommandText = @"
DELETE FROM AppTokens 
WHERE UserName = @username
";

        command.Parameters.Add(new SqlParameter
        {
            ParameterName = "@username",
            Value = username,
            SqlDbType = SqlDbType.NVarChar
        });
        command.ExecuteNonQuery();
    }


    /// <summary>
    ///     Does the AccessToken Exist in the DB?
    /// </summary>
    public static bool CheckIfTokenExist(DbConnection localSqlConnection, string tokenWithSigning, string username)
    {
        var command = localSqlConnection.CreateCommand();
        command.CommandText = @"
SELECT TOP 1 Token FROM AppTokens 
WHERE
Token = @token 
AND UserName = @username
";

        command.Parameters.Add(new SqlParameter
        {
            ParameterName = "@token",
            Value = tokenWithSigning,
            SqlDbType = SqlDbType.NVarChar
        });
        command.Parameters.Add(new SqlParameter
        {
            ParameterName = "@username",
            Value = username,
            SqlDbType = SqlDbType.NVarChar
        });
        // True needs a matching row whose Token is non-empty; a NULL Token converts to an empty
        // string and gives false. The reader is closed on both return paths so the connection is
        // free for its next command.
        var reader = command.ExecuteReader();
        if (!reader.HasRows)
        {
            reader.Close();
            return false;
        }

        reader.Read();
        var exist = !string.IsNullOrEmpty(reader["Token"].ToString());
        reader.Close();
        return exist;
    }
}
