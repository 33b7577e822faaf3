/*
 * Builds SQL Server connection strings from the class's server settings, opens connections, runs
 * batched SQL text, maps .NET types to SQL column types or SqlDbType values, and stores a last-run
 * timestamp for each task. It also reads the installed version and install date of three products
 * from the Windows uninstall registry keys, checking the Wow6432Node (32-bit) view before the
 * 64-bit one, and writes them to InstalledProducts. The methods that use the shared
 * SQLDBConnection need it to be open before they are called; the others open and dispose their own
 * connection. Process helpers count, match by command line, or kill processes by name, and default
 * to ScriptName. Mail helpers work out a sender address, looking it up in Active Directory through
 * configured domain accounts when an AD object is passed in.
 */
using System;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Diagnostics;
using System.Management;
using Microsoft.Win32;
using Utilities;
using ELDANOR.Common;

namespace UserManagement {
    // ReSharper disable InconsistentNaming
    public partial class UserManagement {

        /// <summary>
        /// Builds the connection string from class-level settings and throws when the server or
        /// database name is the empty string. Application Name falls back to ScriptName when
        /// CallerName is blank, so server-side session lists show who opened the connection. Bool
        /// settings are interpolated as "True"/"False", which SqlClient accepts.
        /// </summary>
        private string GenerateConnectionString(bool MarsEnabled, string CallerName) {
            if (StudentsServer == "") { throw new Exception("SQL Server not specified"); }
            if (StudentsServerDataBaseName == "") { throw new Exception("Databasename not specified"); }

            var ConnString = 
                $"Server=tcp:{StudentsServer};" +
                $"Database={StudentsServerDataBaseName};" +
                $"Connection Timeout={ConnectionTimeOut};" +
                $"TrustServerCertificate={SQLConnectionTrustServerCertificate};" +
                $"MultipleActiveResultSets={MarsEnabled};" +
                $"Encrypt={SQLConnectionEncryption};" +
                $"Application Name=\"{(string.IsNullOrWhiteSpace(CallerName) ? ScriptName : CallerName)}\"";
            // A non-empty user name selects SQL authentication, and the user and password are
            // wrapped in single quotes with any embedded quote doubled; for example O'Neil is
            // written as 'O''Neil'. Otherwise the connection uses Windows integrated security for
            // the account running the process.
            if (StudentsServerUser != "") {
                ConnString += ";UID='" + StudentsServerUser.Replace("'", "''") +
                              "';PWD='" +
                              StudentsServerPassword.Replace("'", "''") + "'";
            } else {
                ConnString += ";Trusted_Connection=Yes";
            }
            return ConnString;
        }

        /// <summary>
        /// The public overload turns MARS on every time.
        /// </summary>
        public string GenerateConnectionString(string CallerName = "") {
            return GenerateConnectionString(true, CallerName);
        }

        /// <summary>
        /// Runs the async open on a thread-pool thread and blocks until it finishes, so synchronous
        /// callers don't deadlock on a captured synchronization context; GetAwaiter().GetResult()
        /// rethrows the original exception instead of an AggregateException.
        /// </summary>
        public SqlConnection Connect2SQLServerNoErrorHandling(string CallerName="") {
            return Task.Run(async () => await Connect2SQLServerNoErrorHandlingAsync(CallerName)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns an open connection that the caller owns and must dispose; errors from opening
        /// are not caught here.
        /// </summary>
        public async Task<SqlConnection> Connect2SQLServerNoErrorHandlingAsync(string CallerName="") {
            var NewSQLDBConnection = new SqlConnection(GenerateConnectionString(CallerName));
            await NewSQLDBConnection.OpenAsync();
            return NewSQLDBConnection;
        }

        /// <summary>
        /// Same as the no-error-handling variant, but the caller chooses whether MARS is enabled.
        /// </summary>
        public async Task<SqlConnection> Connect2SQLServerAsync(bool MarsEnabled = true, string CallerName = "") {
            var NewSQLDBConnection = new SqlConnection(GenerateConnectionString(MarsEnabled, CallerName));
            await NewSQLDBConnection.OpenAsync();
            return NewSQLDBConnection;
        }

        /// <summary>
        /// Synchronous wrapper; it blocks on a thread-pool thread for the same reason as
        /// Connect2SQLServerNoErrorHandling.
        /// </summary>
        public void PerformSQLNewConnectionNoErrorHandling(StringBuilder Str, bool UseTransaction = false) {
            Task.Run(async () => {
                await PerformSQLNewConnectionNoErrorHandlingAsync(Str, UseTransaction);
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Sends the whole accumulated batch as one command on a fresh connection and then clears
        /// the builder so the caller can reuse it. An empty builder returns at once, without
        /// logging or connecting. If execution throws, neither the "Insert stop" log line nor the
        /// Clear is reached, so the builder keeps its text.
        /// </summary>
        public async Task PerformSQLNewConnectionNoErrorHandlingAsync(StringBuilder Str, bool UseTransaction = false) {
            if (Str.Length == 0) { return; }
            await Write2LogFileAsync("Insert start");
            
            using (var LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync()) {
                var SQL = Str.ToString();
          
                // With XACT_ABORT ON, most runtime errors roll back the open transaction and stop
                // the batch; the text added here brackets the caller's statements with BEGIN
                // TRANSACTION and COMMIT.
                if (UseTransaction) { 
                    SQL = "SET XACT_ABORT ON; BEGIN TRANSACTION " + Environment.NewLine +
                          SQL + Environment.NewLine +
                          " If (@@ERROR <> 0) Begin ROLLBACK TRANSACTION Return End COMMIT;";
                }
                
                var Cmd = (SqlCommand)LocalSQLDBConnection.CreateCommand();
                Cmd.CommandText = SQL; 
                // SqlCommand.CommandTimeout is in seconds and comes from the class settings, not
                // from the connection string's Connection Timeout.
                Cmd.CommandTimeout = CommandTimeOut; 
                await Cmd.ExecuteNonQueryAsync();
            }
          
            await Write2LogFileAsync("Insert stop");                  
            Str.Clear();
        }

        /// <summary>
        /// Produces a column definition fragment such as "NvarChar(50) Not Null Default('x')" for
        /// the call (typeof(string), true, 50, "x"). A Nullable&lt;T&gt; type overrides NotNull to
        /// false and is then unwrapped. FieldLength depends on the type: for strings, a positive
        /// value is used as the length, 0 gives 100, and -1 gives Max; for DateTime, 1 gives Date,
        /// 2 gives Time, and any other value gives DateTime2.
        /// </summary>
        public string ConvertDotNetTypeToSQLType(Type Type, bool NotNull = false, int FieldLength = 0, string DefaultValue = "") {
            var SQLType = "";

            if (Type.IsGenericType && Type.GetGenericTypeDefinition().Equals(typeof(Nullable<>))) { NotNull = false; }
            if (Nullable.GetUnderlyingType(Type) != null) { Type = Nullable.GetUnderlyingType(Type); }

            // byte maps to a one-character Char column, not to tinyint.
            if (Type == typeof(byte)) {
                SQLType = "Char(1)";
            } else if (Type == typeof(int)) {
                SQLType = "Int";
            } else if (Type == typeof(long)) {
                SQLType = "Bigint";
            } else if (Type == typeof(string)) {
                //A field length of 0 indicates a field width of 100.
                if (FieldLength > 0) {
                    SQLType = "NvarChar(" + FieldLength + ")";
                } else if (FieldLength == 0) {
                    SQLType = "NvarChar(100)";
                } else if (FieldLength == -1) {
                    SQLType = "NvarChar(Max)";
                }

            } else if (Type == typeof(bool)) {
                SQLType = "Bit";
            } else if (Type == typeof(DateTime)) {
                switch (FieldLength) {
                    case 0:
                        SQLType = "DateTime2";
                        break;
                    case 1:
                        SQLType = "Date";
                        break;
                    case 2:
                        SQLType = "Time";
                        break;
                    default:
                        SQLType = "DateTime2";
                        break;
                }
            } else if (Type == typeof(DateTimeOffset)) {
                SQLType = "DateTimeOffset";
            } else if (Type == typeof(decimal)) {
                SQLType = "DECIMAL(18,0)";
            } else if (Type == typeof(Guid)) {
                SQLType = "UNIQUEIDENTIFIER";
            } else if (Type == typeof(float) || Type == typeof(double)) {
                SQLType = "FLOAT";
            }


            // Any type not listed above, such as short or char, throws here.
            if (string.IsNullOrWhiteSpace(SQLType)) { throw new Exception("Type not recognized. Type = " + Type.Name); }
            if (NotNull) { SQLType = SQLType + " Not Null"; }
            // The default value is written as a quoted literal, so even numeric defaults come out
            // as, for example, Default('0').
            if (!string.IsNullOrWhiteSpace(DefaultValue)) { SQLType = SQLType + " Default('" + DefaultValue + "')"; }
            return SQLType;
        }

        /// <summary>
        /// Returns bare type names with no length, null-ability or default. Unlike the overload
        /// above, long is not mapped here and throws.
        /// </summary>
        public string ConvertDotNetTypeToSQLType(Type Type) {
            var SQLType = "";

            if (Nullable.GetUnderlyingType(Type) != null) { Type = Nullable.GetUnderlyingType(Type); }

            if (Type == typeof(byte)) {
                SQLType = "Char";
            } else if (Type == typeof(int)) {
                SQLType = "Int";
            } else if (Type == typeof(string)) {
                SQLType = "NvarChar";
            } else if (Type == typeof(bool)) {
                SQLType = "Bit";
            } else if (Type == typeof(DateTime)) {
                SQLType = "DateTime2";
            } else if (Type == typeof(DateTimeOffset)) {
                SQLType = "DateTimeOffset";
            } else if (Type == typeof(decimal)) {
                SQLType = "DECIMAL(18,0)";
            } else if (Type == typeof(Guid)) {
                SQLType = "UNIQUEIDENTIFIER";
            } else if (Type == typeof(float) || Type == typeof(double)) {
                SQLType = "FLOAT";
            }

            if (string.IsNullOrWhiteSpace(SQLType)) { throw new Exception("Type not recognized. Type = " + Type.Name); }
            return SQLType;
        }

        /// <summary>
        /// Maps to SqlDbType for parameter definitions and covers the same set of types as the
        /// bare-name overload; byte becomes Char.
        /// </summary>
        public SqlDbType ConvertTypeToSQLType(Type Type) {
            if (Nullable.GetUnderlyingType(Type) != null) { Type = Nullable.GetUnderlyingType(Type); }
            if (Type == typeof(byte)) { return SqlDbType.Char; }
            if (Type == typeof(int)) { return SqlDbType.Int; }
            if (Type == typeof(string)) { return SqlDbType.NVarChar; }
            if (Type == typeof(bool)) { return SqlDbType.Bit; }
            if (Type == typeof(DateTime)) { return SqlDbType.DateTime2; }
            if (Type == typeof(DateTimeOffset)) { return SqlDbType.DateTimeOffset; }
            if (Type == typeof(decimal)) { return SqlDbType.Decimal; }
            if (Type == typeof(Guid)) { return SqlDbType.UniqueIdentifier; }
            if (Type == typeof(float) || Type == typeof(double)) { return SqlDbType.Float; }
            
            throw new Exception("Type not recognized. Type = " + Type.Name);
        }

        /// <summary>
        /// Parses a "day-month-year" string. For " 5 - 3 - 2021 ", the split on '-' gives " 5 ", "
        /// 3 " and " 2021 ", which are trimmed to "5", "3" and "2021" and padded to "05" and "03",
        /// so the result is new DateTime(2021, 3, 5). Fewer than three parts throws
        /// IndexOutOfRangeException, and non-numeric parts throw FormatException.
        /// </summary>
        public DateTime ConvertStringToDate(string StringToBeConverted) {
            var IndividualData = StringToBeConverted.Split('-');
            IndividualData[0] = IndividualData[0].Trim(' ');
            IndividualData[1] = IndividualData[1].Trim(' ');
            IndividualData[2] = IndividualData[2].Trim(' ');

            if (IndividualData[0].Length == 1) { IndividualData[0] = "0" + IndividualData[0]; }
            if (IndividualData[1].Length == 1) { IndividualData[1] = "0" + IndividualData[1]; }

            return new DateTime(Convert.ToInt32(IndividualData[2]), Convert.ToInt32(IndividualData[1]), Convert.ToInt32(IndividualData[0]));
        }

        /// <summary>
        /// Returns DateTimeOffset.MinValue when the task has no row or its LastRun is NULL; that
        /// value compares earlier than any real timestamp. Only the first row is read if the name
        /// appears more than once.
        /// </summary>
        public async Task<DateTimeOffset> GetTasksLastRun(string TaskName) {
            using (var LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync()) {
                var Cmd = new SqlCommand("Select LastRun From TasksLastRun Where (TaskName = @TaskName)", LocalSQLDBConnection) {
                    CommandTimeout = CommandTimeOut
                };
                Cmd.Parameters.AddWithValue("TaskName", TaskName);
                using (var Reader = (SqlDataReader)await Cmd.ExecuteReaderAsync()) {
                    if (!Reader.HasRows) {
                        return DateTimeOffset.MinValue;
                    } else {
                        Reader.Read();
                        if (Reader["LastRun"] == DBNull.Value) {
                            return DateTimeOffset.MinValue;
                        } else {
                            // This cast succeeds only if the column holds datetimeoffset values.
                            return (DateTimeOffset)Reader["LastRun"];
                        }
                    }
                }
            }
        }

        public async Task UpdateTasksLastRun(string TaskName) {
            using (var LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync("")) {
                var Cmd = new SqlCommand("\r\n" +
                                         "Update TasksLastRun Set LastRun = @GetDate Where (TaskName = @TaskName)\r\n" +
                                         "If @@RowCount = 0\r\n" +
                                         "    Insert Into TasksLastRun (TaskName, LastRun)\r\n" +
                                         "    Values (@TaskName, @GetDate)\r\n", LocalSQLDBConnection);
                Cmd.Parameters.AddWithValue("GetDate", DateTimeOffset.Now);
                Cmd.Parameters.AddWithValue("TaskName", TaskName);
                await Cmd.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Runs on the shared SQLDBConnection, which must already be open; it reads only the first
        /// row and returns an empty string when the table is empty.
        /// </summary>
        public async Task<string> GetDatabaseVersion() {
            var Cmd = new SqlCommand("Select DatabaseVersion From dbo.Table_DatabaseInformation", SQLDBConnection);
            var Reader = await Cmd.ExecuteReaderAsync();

            if (!Reader.HasRows) {
                Reader.Close();
                return "";
            }

            Reader.Read();
            var Version = Reader["DatabaseVersion"].ToString();
            Reader.Close();
            return Version;
        }

        /// <summary>
        /// The fallback to the 64-bit view also runs when a matching 32-bit entry has an empty
        /// DisplayVersion.
        /// </summary>
        public string GetBackendVersion() {
            //Check for 32 bit version.
            var ELDANORVersionNumber = GetELDANORBackendInstalledVersion("Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall");

            if (string.IsNullOrEmpty(ELDANORVersionNumber)) {
                //Check for 64 bit version
                ELDANORVersionNumber = GetELDANORBackendInstalledVersion(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            }

            //Null if ELDANOR wasn't found.
            return ELDANORVersionNumber;
        }

        /// <summary>
        /// Walks every subkey under the given HKLM uninstall path and returns DisplayVersion from
        /// the first entry whose DisplayName and Publisher match (ordinal, case-insensitive).
        /// Convert.ToString turns a missing value into an empty string, so entries without these
        /// values simply don't match.
        /// </summary>
        private string GetELDANORBackendInstalledVersion(string RegPath) {
            var Key = Registry.LocalMachine.OpenSubKey(RegPath);
            if (Key != null) {
                foreach (var SubKeyName in Key.GetSubKeyNames()) {
                    var SubKey = Key.OpenSubKey(SubKeyName);
                    var ProdName = SubKey.GetValue("DisplayName");
                    var Publisher = Convert.ToString(SubKey.GetValue("Publisher"));
                    if (Convert.ToString(ProdName).Equals("user management system", StringComparison.OrdinalIgnoreCase) && Publisher.Equals("dallefen", StringComparison.OrdinalIgnoreCase)) {
                        return Convert.ToString(SubKey.GetValue("DisplayVersion"));
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks in the 32-bit view first, then in the 64-bit view when nothing was found there;
        /// null means neither view gave a date.
        /// </summary>
        public DateTime? GetBackendInstallDate() {
            //Check for 32 bit version.
            var ELDANORInstallDate = GETUMSBackendInstalledDate("Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall");

            if (ELDANORInstallDate == null) {
                //Check for 64 bit version
                ELDANORInstallDate = GETUMSBackendInstalledDate(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            }

            return ELDANORInstallDate;
        }

        /// <summary>
        /// InstallDate is parsed as an eight-digit yyyyMMdd string; any other format throws
        /// FormatException. A matching entry without InstallDate returns null at once, and the
        /// public wrapper then tries the other registry view.
        /// </summary>
        private DateTime? GETUMSBackendInstalledDate(string RegPath) {
            var Key = Registry.LocalMachine.OpenSubKey(RegPath);
            if (Key == null) {
                return null;
            }

            foreach (var SubKeyName in Key.GetSubKeyNames()) {
                var SubKey = Key.OpenSubKey(SubKeyName);
                var ProdName = SubKey.GetValue("DisplayName");
                var Publisher = Convert.ToString(SubKey.GetValue("Publisher"));
                if (Convert.ToString(ProdName).Equals("user management system", StringComparison.OrdinalIgnoreCase) && Publisher.Equals("dallefen", StringComparison.OrdinalIgnoreCase)) {
                    if (SubKey.GetValue("InstallDate") != null) { return DateTime.ParseExact(SubKey.GetValue("InstallDate").ToString(), "yyyyMMdd", null); }
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// The UPDATE has no WHERE clause, so it sets every row of InstalledProducts. A missing
        /// version is stored as an empty string and a missing date as NULL. It runs on the shared
        /// SQLDBConnection.
        /// </summary>
        public async Task UpdateBackendVersion() {
            var VersionNumber = GetBackendVersion();
            var InstallDate = GetBackendInstallDate();

            var Cmd = new SqlCommand("Update InstalledProducts Set BackendVersion = @Version, BackendInstallDate = @InstallDate",SQLDBConnection);
            Cmd.Parameters.AddWithValue("Version", VersionNumber == null ? "" : VersionNumber);
            Cmd.Parameters.AddWithValue("InstallDate", (InstallDate == null ? (object)DBNull.Value : InstallDate));
            await Cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Same lookup order as GetBackendVersion; a whitespace-only version also triggers the
        /// 64-bit search.
        /// </summary>
        public string GetFrontendVersion() {
            //Check for 32 bit version.
            string ELDANORInstalledFrontendVersionNumber = GetELDANORFrontendInstalledVersion("Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall");

            if (string.IsNullOrWhiteSpace(ELDANORInstalledFrontendVersionNumber)) {
                //Check for 64 bit version
                ELDANORInstalledFrontendVersionNumber = GetELDANORFrontendInstalledVersion(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            }

            //Null if ELDANOR wasn't found.
            return ELDANORInstalledFrontendVersionNumber;
        }

        /// <summary>
        /// Unlike the backend lookup, null values are skipped with ?. and the names are compared
        /// with CurrentCultureIgnoreCase, so the match can depend on the thread's culture.
        /// </summary>
        private string GetELDANORFrontendInstalledVersion(string RegPath) {
            var Key = Registry.LocalMachine.OpenSubKey(RegPath);
            if (Key != null) {
                foreach (var SubKeyName in Key.GetSubKeyNames()) {
                    var SubKey = Key.OpenSubKey(SubKeyName);
                    var ProdName = SubKey.GetValue("DisplayName")?.ToString();
                    var Publisher = SubKey.GetValue("Publisher")?.ToString();
                    if (ProdName != null && (Publisher != null && (ProdName.Equals("eldanor academic web", StringComparison.CurrentCultureIgnoreCase) && Publisher.Equals("dallefen", StringComparison.CurrentCultureIgnoreCase)))) {
                        return SubKey.GetValue("DisplayVersion").ToString();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same two-view lookup as GetBackendInstallDate, for the frontend product.
        /// </summary>
        public DateTime? GetFrontendInstallDate() {
            //Check for 32 bit version.
            var ELDANORInstallDate = GETUMSFrontendInstalledDate("Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall");

            if (ELDANORInstallDate == null) {
                //Check for 64 bit version
                ELDANORInstallDate = GETUMSFrontendInstalledDate(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            }

            return ELDANORInstallDate;
        }

        /// <summary>
        /// The date lookup compares names ordinally, while GetELDANORFrontendInstalledVersion uses
        /// the current culture.
        /// </summary>
        private DateTime? GETUMSFrontendInstalledDate(string RegPath) {
            var Key = Registry.LocalMachine.OpenSubKey(RegPath);
            if (Key == null) {
                return null;
            }

            foreach (var SubKeyName in Key.GetSubKeyNames()) {
                var SubKey = Key.OpenSubKey(SubKeyName);
                var ProdName = SubKey.GetValue("DisplayName");
                var Publisher = Convert.ToString(SubKey.GetValue("Publisher"));
                if (Convert.ToString(ProdName).Equals("eldanor academic web", StringComparison.OrdinalIgnoreCase) && Publisher.Equals("dallefen", StringComparison.OrdinalIgnoreCase)) {
                    if (SubKey.GetValue("InstallDate") != null) { return DateTime.ParseExact(SubKey.GetValue("InstallDate").ToString(), "yyyyMMdd", null); }
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Like UpdateBackendVersion, it updates every row of InstalledProducts, but sets only the
        /// frontend columns.
        /// </summary>
        public async Task UpdateFrontendVersion() {
            var VersionNumber = GetFrontendVersion();
            var InstallDate = GetFrontendInstallDate();

            var Cmd = new SqlCommand("Update InstalledProducts Set FrontendVersion = @Version, FrontendInstallDate = @InstallDate", SQLDBConnection);
            Cmd.Parameters.AddWithValue("Version", VersionNumber == null ? "" : VersionNumber);
            Cmd.Parameters.AddWithValue("InstallDate", (InstallDate == null ? (object)DBNull.Value : InstallDate));
            await Cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Same two-view lookup as the frontend version, for the third product.
        /// </summary>
        public string GetGuardianVersion() {
            //Check for 32 bit version.
            var ELDANORInstalledGuardianVersionNumber = GetELDANORGuardianInstalledVersion("Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall");

            if (string.IsNullOrWhiteSpace(ELDANORInstalledGuardianVersionNumber)) {
                //Check for 64 bit version
                ELDANORInstalledGuardianVersionNumber = GetELDANORGuardianInstalledVersion(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            }

            //Null if ELDANOR Guardian wasn't found.
            return ELDANORInstalledGuardianVersionNumber;
        }

        /// <summary>
        /// Matches with the same culture-sensitive, null-skipping rules as the frontend version
        /// lookup.
        /// </summary>
        private string GetELDANORGuardianInstalledVersion(string RegPath) {
            var Key = Registry.LocalMachine.OpenSubKey(RegPath);
            if (Key != null) {
                foreach (var SubKeyName in Key.GetSubKeyNames()) {
                    var SubKey = Key.OpenSubKey(SubKeyName);
                    var ProdName = SubKey.GetValue("DisplayName")?.ToString();
                    var Publisher = SubKey.GetValue("Publisher")?.ToString();
                    if (ProdName != null && (Publisher != null && (ProdName.Equals("ELDANOR Guardian Websetup", StringComparison.CurrentCultureIgnoreCase) && Publisher.Equals("dallefen", StringComparison.CurrentCultureIgnoreCase)))) {
                        return SubKey.GetValue("DisplayVersion").ToString();
                    }
                }
            }
            return null;
        }

        public DateTime? GetGuardianInstallDate() {
            //Check for 32 bit version.
            var ELDANORInstallDate = GETUMSGuardianInstalledDate("Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall");

            if (ELDANORInstallDate == null) {
                //Check for 64 bit version
                ELDANORInstallDate = GETUMSGuardianInstalledDate(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            }

            return ELDANORInstallDate;
        }

        /// <summary>
        /// Parses InstallDate as yyyyMMdd, the same way as the backend and frontend date lookups.
        /// </summary>
        private DateTime? GETUMSGuardianInstalledDate(string RegPath) {
            var Key = Registry.LocalMachine.OpenSubKey(RegPath);
            if (Key == null) {
                return null;
            }

            foreach (var SubKeyName in Key.GetSubKeyNames()) {
                var SubKey = Key.OpenSubKey(SubKeyName);
                var ProdName = SubKey.GetValue("DisplayName");
                var Publisher = Convert.ToString(SubKey.GetValue("Publisher"));
                if (Convert.ToString(ProdName).Equals("ELDANOR Guardian Websetup", StringComparison.OrdinalIgnoreCase) && Publisher.Equals("dallefen", StringComparison.OrdinalIgnoreCase)) {
                    if (SubKey.GetValue("InstallDate") != null) { return DateTime.ParseExact(SubKey.GetValue("InstallDate").ToString(), "yyyyMMdd", null); }
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Updates only the Guardian columns, on every row of InstalledProducts.
        /// </summary>
        public async Task UpdateGuardianVersion() {
            var GuardianVersionNumber = GetGuardianVersion();
            var GuardianInstallDate = GetGuardianInstallDate();

            var Cmd = new SqlCommand("Update InstalledProducts Set GuardianVersion = @Version, GuardianInstallDate = @InstallDate", SQLDBConnection);
            Cmd.Parameters.AddWithValue("Version", GuardianVersionNumber == null ? "" : GuardianVersionNumber);
            Cmd.Parameters.AddWithValue("InstallDate", (GuardianInstallDate == null ? (object)DBNull.Value : GuardianInstallDate));
            await Cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Copies LocalNumberLength and CountryCode from the first row of SMSServerSettings into
        /// class state and leaves them unchanged when the table is empty. The (int) cast throws if
        /// the column is NULL or is not an int.
        /// </summary>
        public async Task GetSMSServerCountryCodeSettingsNoErrorHandling() { 
            var Cmd = new SqlCommand("Select * From SMSServerSettings", SQLDBConnection); 
            var Reader = await Cmd.ExecuteReaderAsync(); 
            if (!Reader.HasRows) {
                Reader.Close(); 
                return; 
            } 
            Reader.Read();

            LocalNumberLength = (int)Reader["LocalNumberLength"];
            CountryCode = Reader["CountryCode"].ToString();
            Reader.Close();
        }

        /// <summary>
        /// Asks WMI's Win32_Process for the process with this id, which matches at most one object.
        /// It returns the trimmed command line, or null when WMI returns no object or no
        /// CommandLine.
        /// </summary>
        private string GetCommandLine(Process process) {
            using (var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
            using (var objects = searcher.Get()) {
                return objects.Cast<ManagementBaseObject>().SingleOrDefault()?["CommandLine"]?.ToString().Trim();
            }
        }

        /// <summary>
        /// Counts processes whose name matches, and returns true as soon as the count reaches the
        /// limit. The limit is 2 when checking ScriptName by default and 1 for an explicit program,
        /// so with the default, three matches return true on the second one and a single match
        /// returns false. ProcessName has no ".exe" extension, so ProgramToCheckFor must be given
        /// without it.
        /// </summary>
        public bool CheckIfProgramRunningWithParams(string Parameters, string ProgramToCheckFor = "") {
            var ProcessesRunning = 0;
            var NumberOfRunningInstancesAllowed = 2;
            var RunningProcesses = Process.GetProcesses();

            if (!string.IsNullOrWhiteSpace(ProgramToCheckFor)) {
                NumberOfRunningInstancesAllowed = 1;
                ProgramToCheckFor = ProgramToCheckFor.ToLower();
            } else {
                ProgramToCheckFor = ScriptName.ToLower();
            }

            foreach (var RunningProcess in RunningProcesses) {
                if (!RunningProcess.ProcessName.Equals(ProgramToCheckFor, StringComparison.OrdinalIgnoreCase)) { continue; }

                if (string.IsNullOrWhiteSpace(Parameters)) {
                    ProcessesRunning++;
                    if (ProcessesRunning == NumberOfRunningInstancesAllowed) { return true; }
                } else {
                    try {
                        // When Parameters is given, it must equal the whole command line as WMI
                        // reports it, including the executable part, ignoring case.
                        if (string.Equals(GetCommandLine(RunningProcess), Parameters, StringComparison.OrdinalIgnoreCase)) {
                            ProcessesRunning++;
                            if (ProcessesRunning == NumberOfRunningInstancesAllowed) { return true; }
                        }
                    }
                    catch (InvalidOperationException) {
                        // Process already exited.
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Kills every process with the matching name (ScriptName by default) whose start time is
        /// at least Minutes before now, as measured by DateHelper.DateDiff in minutes. That can
        /// include the current process if the names match.
        /// </summary>
        public void KillProgramIfItRunsLongerThan(int Minutes, string ProgramToCheckFor = "") {
            var RunningProcesses = Process.GetProcesses();

            if (!string.IsNullOrWhiteSpace(ProgramToCheckFor)) {
                ProgramToCheckFor = ProgramToCheckFor.ToLower();
            } else {
                ProgramToCheckFor = ScriptName.ToLower();
            }

            foreach (var RunningProcess in RunningProcesses) {
                if (!RunningProcess.ProcessName.Equals(ProgramToCheckFor, StringComparison.OrdinalIgnoreCase)) { continue; }

                var StartTime = RunningProcess.StartTime;

                if (DateHelper.DateDiff(DateHelper.DateInterval.Minute, StartTime, DateTime.Now) >= Minutes) {
                    RunningProcess.Kill();
                }
            }
        }

        /// <summary>
        /// Counts every process with the matching name, including the current one when it has the
        /// same name.
        /// </summary>
        public int CheckIfProgramIsRunningNumberOfTime(string ProgramToCheckFor = "") {
            var RunningProcesses = Process.GetProcesses();
            var NumberOfInstances = 0;
           
            if (!string.IsNullOrWhiteSpace(ProgramToCheckFor)) {
                ProgramToCheckFor = ProgramToCheckFor.ToLower();
            } else {
                ProgramToCheckFor = ScriptName.ToLower();
            }
           
            foreach (var RunningProcess in RunningProcesses) {
                if (RunningProcess.ProcessName.Equals(ProgramToCheckFor, StringComparison.OrdinalIgnoreCase)) {
                    NumberOfInstances = NumberOfInstances + 1;
                }
            }
           
            return NumberOfInstances;
        }

        /// <summary>
        /// Opens the help page through the shell so the default browser handles it; a non-blank
        /// SubSection is appended after '#' as a page anchor.
        /// </summary>
        public void LaunchHelp(string HelpPage, string SubSection = null) {
            Process.Start(new ProcessStartInfo("http://wiki.umshelp.example/index.php/" + HelpPage + (string.IsNullOrWhiteSpace(SubSection) ? "" : ("#" + SubSection))) { UseShellExecute = true });
        }

        /// <summary>
        /// Replaces every match of the mail-nickname pattern with an underscore first, then every
        /// match of the PowerShell-variable pattern; both patterns are class-level fields.
        /// </summary>
        public string CleanPowershellVarName(string VariableName) {
            VariableName = Regex.Replace(VariableName, NotAllowedMailNickNameChars, "_");
            VariableName = Regex.Replace(VariableName, NotAllowedPowershellVarChars, "_");
            return VariableName;
        }

        /// <summary>
        /// Returns language codes based on which HTML columns of the list are non-empty: HTMLCode
        /// adds "1" and HTMLCodeDK adds "0". If both are filled, the result is ["1","0"]; if there
        /// is no row or both are empty, it is ["1"]. A NULL column gives an empty string through
        /// DBNull.ToString, so it counts as empty.
        /// </summary>
        public async Task<string[]> GetITRuleLanguages(int ID) {
            using (var LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync("")) {
                var ITRuleLanguages = "";
                var SelectCMD = new SqlCommand("Select * From ActivitiesWebMergeLists Where (ID = " + ID + ")", LocalSQLDBConnection) {
                    CommandTimeout = CommandTimeOut
                };
                var Reader = await SelectCMD.ExecuteReaderAsync();

                if (!Reader.HasRows) {
                    Reader.Close();
                    return new[] {"1"};
                }

                Reader.Read();

                if (Reader["HTMLCode"].ToString() != "") { ITRuleLanguages += "1,"; }
                if (Reader["HTMLCodeDK"].ToString() != "") { ITRuleLanguages += "0,"; }
                Reader.Close();

                if (string.IsNullOrWhiteSpace(ITRuleLanguages)) { return new[] { "1" }; }

                // The trailing comma is removed before splitting; with it, Split would return an
                // extra empty element.
                ITRuleLanguages = ITRuleLanguages.Substring(0, ITRuleLanguages.Length - 1); //Remove last comma
                return ITRuleLanguages.Split(',');
            }
        }

        /// <summary>
        /// Finds the configured account for the domain (ignoring case) and binds to LDAP with that
        /// account's credentials, then asks AD_WEB for the user's primary mail address. It returns
        /// "" when no account is configured for the domain. Only ELDANORException is caught, and it
        /// is logged as information; other exceptions reach the caller.
        /// </summary>
        public string GetEMailFromAD(string UserName, string Domain, AD AD_WEB) {
            var Result = "";

            var DomainAccount = DomainAccounts.FirstOrDefault(x => x.Domain.Equals(Domain, StringComparison.OrdinalIgnoreCase));
            if (DomainAccount == null) { return Result; }

            try {
                using (var Path = new DirectoryEntry("LDAP://" + DomainAccount.Domain, DomainAccount.Domain + @"\" + DomainAccount.Username, DomainAccount.Password)) {
                    Result = AD_WEB.GetPrimaryMailAdressNew(UserName, Path);
                }
            } catch (ELDANOR.ELDANORException) {
                objEventLog.WriteEntry("User " + UserName + " does not exist in domain: " + Domain, EventLogEntryType.Information);
            }

            return Result;
        }

        /// <summary>
        /// For Office365, the result is the account's From address when Graph is used and the mail
        /// server user name otherwise; FromUser and AD are ignored in that case. For other
        /// providers, a blank FromUser gives "".
        /// </summary>
        public string ReturnMailSenderBasedOnMailProvider(MailAccount MailAccount, string MailServerUserName, string Domain, string FromUser = null, AD AD = null) {
            if (MailAccount.MailProvider == MailProvider.Office365) {
                if (MailAccount.UseGraph) {
                    return MailAccount.MailAccountFrom;
                } else {
                    return MailServerUserName;
                }
            }

            if (string.IsNullOrWhiteSpace(FromUser)) { return ""; }

            // Without AD, only the domain is added, and only when FromUser has no '@'. For
            // FromUser "a", Domain "d" gives "a@d" and Domain "@d" also gives "a@d", so the '@' is
            // never doubled.
            if (AD == null) {
                //No AD, so all we can do is add the domain.
                if (!FromUser.Contains($"{'@'}")) {
                    if (!Domain.StartsWith($"{'@'}")) {
                        FromUser += "@" + Domain;
                    } else {
                        FromUser += Domain;
                    }
                }
                return FromUser;
            } else {
                // Keeps only the part before '@' so AD is searched by account name; an address
                // found in AD replaces it, and otherwise the domain is added back using the same
                // '@' rule as above.
                if (FromUser.Contains($"{'@'}")) {
                    FromUser = FromUser.Substring(0, FromUser.IndexOf('@'));
                }

                var ADMail = GetEMailFromAD(FromUser, Domain, AD);
                if (!string.IsNullOrWhiteSpace(ADMail)) { FromUser = ADMail; }

                if (!FromUser.Contains($"{'@'}")) {
                    if (!Domain.StartsWith($"{'@'}")) {
                        FromUser += "@" + Domain;
                    } else {
                        FromUser += Domain;
                    }
                }
                return FromUser;
            }
        }
    }
}
