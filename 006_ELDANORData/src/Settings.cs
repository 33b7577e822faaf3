/*
 * Reads and writes per-user app settings through a caller-supplied connection: a user's five
 * subscription values, the app's two theme colors and its stored images. Each method builds one
 * command and binds its values as parameters. Reads open a reader, use at most the first row and
 * close the reader before returning. GetSubscription returns the same UpdateSubscriptionCommand
 * shape that UpdateSubscription takes. Colors and images are both found by following a
 * web-settings ID to its linked AppSettings row.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using ELDANOR.Data.Models.App;
using ELDANOR.Data.Models.Settings;

namespace ELDANOR.Data.Controllers
{
    public static class Settings
    {
        public static void UpdateSubscription(DbConnection connection, string username,
            UpdateSubscriptionCommand command)
        {
            var cmd = connection.CreateCommand();
            cmd.CommandText = @"
UPDATE SubScriptions
SET 
	AppSubNews = @SubNews, 
	AppSubGrades = @SubGrades, 
	AppSubTimeTable = @SubTimetable, 
	AppSubTimeTableChanges = @SubTimetableChanges, 
	AppSubTimeTableHoursBefore = @SubTimetableHoursBefore
WHERE
UserName = @username;

If @@ROWCOUNT = 0
	Insert Into SubScriptions (UserName, AppSubNews, AppSubGrades, AppSubTimeTable, AppSubTimeTableChanges, AppSubTimeTableHoursBefore)
	Values (@username, @SubNews, @SubGrades, @SubTimetable, @SubTimetableChanges, @SubTimetableHoursBefore)
";
            cmd.Parameters.Add(new SqlParameter() {ParameterName = "@SubNews", Value = command.SubNews, SqlDbType = System.Data.SqlDbType.Bit});
            cmd.Parameters.Add(new SqlParameter() {ParameterName = "@SubGrades", Value = command.SubGrades, SqlDbType = System.Data.SqlDbType.Bit});
            cmd.Parameters.Add(new SqlParameter() {ParameterName = "@SubTimetable", Value = command.SubTimetable, SqlDbType = System.Data.SqlDbType.Bit});
            cmd.Parameters.Add(new SqlParameter() {ParameterName = "@SubTimetableChanges", Value = command.SubTimetableChanges, SqlDbType = System.Data.SqlDbType.Bit});
            // The hours value is the only integer setting; the other four values are bound as
            // bits.
            cmd.Parameters.Add(new SqlParameter() {ParameterName = "@SubTimetableHoursBefore", Value = command.SubTimetableHoursBefore, SqlDbType = System.Data.SqlDbType.Int});
            cmd.Parameters.Add(new SqlParameter() {ParameterName = "@username", Value = username, SqlDbType = System.Data.SqlDbType.NVarChar});
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns null when nothing matches. Because of the inner join, a user needs both an
        /// AppTokens row and a SubScriptions row to get a result. If several AppTokens rows share
        /// the username, only the first joined row is read. Null columns fall back to false, or to
        /// 1 for the hours value, so the casts below never receive DBNull.
        /// </summary>
        public static UpdateSubscriptionCommand GetSubscription(DbConnection connection, string username)
        {
            var cmd = connection.CreateCommand();
            cmd.CommandText = @"
Select IsNull(SubScriptions.AppSubGrades, 'False') As AppSubGrades
, IsNull(SubScriptions.AppSubNews, 'False') As AppSubNews
, IsNull(SubScriptions.AppSubTimeTable, 'False') As AppSubTimeTable
, IsNull(SubScriptions.AppSubTimeTableChanges, 'False') As AppSubTimeTableChanges
, IsNull(SubScriptions.AppSubTimeTableHoursBefore, 1) As AppSubTimeTableHoursBefore
From AppTokens
Join SubScriptions On SubScriptions.UserName = AppTokens.UserName
Where
AppTokens.UserName = @username
";
            cmd.Parameters.Add(new SqlParameter() {ParameterName = "@username", Value = username, SqlDbType = System.Data.SqlDbType.NVarChar});

            var reader = cmd.ExecuteReader();
            if (!reader.HasRows)
            {
                reader.Close();
                return null;
            }

            // HasRows above guarantees that this first Read finds a row.
            reader.Read();
            var result = new UpdateSubscriptionCommand();
            result.SubNews = (bool) reader["AppSubNews"];
            result.SubTimetable = (bool) reader["AppSubTimeTable"];
            result.SubTimetableChanges = (bool) reader["AppSubTimeTableChanges"];
            result.SubTimetableHoursBefore = (int) reader["AppSubTimeTableHoursBefore"];
            result.SubGrades = (bool) reader["AppSubGrades"];
            reader.Close();

            return result;
        }

        /// <summary>
        /// Using the WebSettingsID, gets the hex colors from the AppSettings table.
        /// </summary>
        public static AppTheme GetAppColors(DbConnection connection, int webSettingsId)
        {
            // Top 1 with the IN subquery picks one AppSettings row linked from the given
            // web-settings row. If there is no such row, the method returns null.
            var cmd = connection.CreateCommand();
            cmd.CommandText = @"
SELECT Top 1 PrimaryColor, SecondaryColor
FROM AppSettings
WHERE
ID IN (SELECT AppSettings_ID From ELDANORWebGeneralSettings WHERE ID = @webSettingsId)
";
            cmd.Parameters.Add(new SqlParameter("@webSettingsId", webSettingsId));
            
            var reader = cmd.ExecuteReader();
            if (!reader.HasRows)
            {
                reader.Close();
                return null;
            }

            reader.Read();
            // These casts expect both color columns to hold strings; a DBNull value would make the
            // cast throw.
            string colorPrimary = (string) reader["PrimaryColor"];
            string colorSecondary = (string) reader["SecondaryColor"];
            reader.Close();

            return new AppTheme
            {
                ColorPrimary = colorPrimary,
                ColorSecondary = colorSecondary
            };
        }

        /// <summary>
        /// Each member's Description is the AppSettings column that GetImage reads. A new image
        /// kind therefore needs both a matching column and a matching Description.
        /// </summary>
        public enum ImageResource
        {
            [Description("Logo")]
            Logo,
            [Description("LoginBackground")]
            LoginBackground,
            [Description("MenuBackground")]
            MenuBackground
        }

        /// <summary>
        /// When FoundImage is false, the other members keep their defaults. HasChanged tells the
        /// caller whether the stored image is newer than the timestamp it passed in.
        /// </summary>
        public class GetImageResult
        {
            public bool FoundImage { get; set; }
            
            public bool HasChanged { get; set; }
            public byte[] Image { get; set; }
            public DateTimeOffset LastChanged { get; set; }
        }
        
        /// <param name="lastChanged">Can be null</param>
        public static async Task<GetImageResult> GetImage(DbConnection connection, int webSettingsId, ImageResource image,
            DateTimeOffset? lastChanged)
        {
            // The column name is taken from the enum's Description and written directly into the
            // SQL text, because a column name cannot be passed as a parameter.
            string column = EnumHelper.GetEnumDescription(image);
            var cmd = connection.CreateCommand();
            cmd.CommandText = $@"
SELECT Top 1 LastChanged, {column}
FROM AppSettings
WHERE
{column} Is Not Null
And ID IN (SELECT AppSettings_ID From ELDANORWebGeneralSettings WHERE ID = @webSettingsId)
";
            cmd.Parameters.Add(new SqlParameter("@webSettingsId", webSettingsId));
            
            var reader = await cmd.ExecuteReaderAsync();
            if (!reader.HasRows)
            {
                reader.Close();
                return new GetImageResult {FoundImage = false};
            }

            reader.Read();
            DateTimeOffset newLastChanged = (DateTimeOffset) reader["LastChanged"];
            // The WHERE clause already excludes null images, so this check is a second guard
            // before the byte[] cast.
            if (reader[column] == DBNull.Value)
            {
                reader.Close();
                return new GetImageResult {FoundImage = false};
            }
            object image1 = reader[column];
            reader.Close();

            var result = new GetImageResult
            {
                FoundImage = true,
                HasChanged = false,
                LastChanged = newLastChanged,
                Image = (byte[]) image1
            };
            // The explicit null test is needed because comparing with a null DateTimeOffset?
            // yields false. For example, if the caller passes 10:00 and the stored value is 10:05,
            // HasChanged is true. With equal or older timestamps it stays false, but Image is
            // still filled.
            if (lastChanged == null || newLastChanged > lastChanged)
            {
                result.HasChanged = true;
            }

            return result;
        }
    }
}
