/*
 * Internal utilities shared by the controllers: an email pattern check, loading embedded resources
 * from this assembly as text or bytes, writing exceptions to the Windows event log, and a test
 * that a date is later than 1900-01-01. The resource loaders build the manifest name by prefixing
 * the assembly name, so callers pass a dotted path relative to the assembly, like the SQL scripts
 * Grades loads.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace ELDANOR.Data.Controllers
{
    internal static class Helper
    {
        public static bool IsEmail(string mail)
        {
            var regExpStr = @"^[a-z0-9!#$%&*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?";
            // Matching ignores case; a null mail makes Regex.IsMatch throw ArgumentNullException.
            return Regex.IsMatch(mail, regExpStr, RegexOptions.IgnoreCase);
        }

        public static string LoadResourceAsString(string statementName)
        {
            var result = string.Empty;

            // Manifest names are the assembly name plus the dotted resource path, for example
            // '<assembly>.Resources.Sql.Grades.GetGrades.sql'.
            var resourceName = Assembly.GetExecutingAssembly().GetName().Name + "." + statementName;
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    throw new InvalidOperationException("Resource not found: " + statementName);

                result = new StreamReader(stream).ReadToEnd();
            }

            // A resource that exists but holds only whitespace is treated as an error, just as a
            // missing one is.
            if (string.IsNullOrWhiteSpace(result))
                throw new InvalidOperationException("Resource was empty: " + statementName);

            return result;
        }

        public static byte[] LoadResourceAsByteArray(string statementName)
        {
            var resourceName = Assembly.GetExecutingAssembly().GetName().Name + "." + statementName;
            using (var manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                using (var memoryStream = new MemoryStream())
                {
                    var buffer = new byte[512];
                    var bytesRead = 0;
                    // Copies in 512-byte chunks until Read returns 0 at the end of the stream.
                    while ((bytesRead = manifestResourceStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        memoryStream.Write(buffer, 0, bytesRead);
                    }

                    return memoryStream.ToArray();
                }
            }
        }

        public static void WriteLog(
            Exception exception,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            // Each call writes one Warning entry with a fixed event ID under the source 'ELDANOR
            // App', holding the caller's member name, file path, line and the exception text.
            var eventLog = new EventLog { Source = "ELDANOR App" };
            eventLog.WriteEntry("(" + memberName + ")" + "\n" +
                                sourceFilePath + "\n" +
                                "(" + sourceLineNumber + ")" +
                                "\n\n" + string.Join(",", exception),
                EventLogEntryType.Warning, 43);
        }

        public static bool DateTimeIsPastInitialTime(DateTime dateTime)
        {
            // Compares dates only, so 1900-01-01 itself and any earlier date return false.
            return dateTime.Date > new DateTime(1900, 1, 1).Date;
        }
    }
}
