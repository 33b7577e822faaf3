/*
 * Builds an AboutItem from version and license text passed in by the caller, plus the database
 * version read from Table_DatabaseInformation through the caller's connection.
 */
using System.Data.Common;
using ELDANOR.Data.Models;

namespace ELDANOR.Data.Controllers
{
    public class About
    {
        public static AboutItem GetAboutItem(DbConnection conn, string eldanorVersion = "", string licenses = "")
        {
            return new AboutItem
            {
                EldanorDataVersion = GetVersion(),
                EldanorVersion = eldanorVersion,
                DatabaseVersion = GetBuildVersion(conn),
                Licenses = licenses,
            };
        }

        public static string GetVersion()
        {
            // Returns a constant empty string, so EldanorDataVersion in GetAboutItem is always
            // empty.
            return "";
        }

        public static string GetBuildVersion(DbConnection conn)
        {
            // The connection must already be open; the command and its reader run directly on it.
            var cmd = conn.CreateCommand();
            cmd.CommandText = "select DatabaseVersion from Table_DatabaseInformation";
            var reader = cmd.ExecuteReader();
            // The return value of Read is not checked, so the query must return at least one row;
            // only the first row's DatabaseVersion is used.
            reader.Read();

            var DatabaseVersion = reader["DatabaseVersion"].ToString();

            reader.Close();

            return DatabaseVersion;
        }
    }
}
