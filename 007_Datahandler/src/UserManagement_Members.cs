// UserManagement members that the other parts of the class use and no other file declares:
// the connection and program settings its caller sets, the log file, the domain accounts and CreatePassword.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using ELDANOR.Common;
using ELDANOR.Common.IniFileSettings;

namespace UserManagement
{
    public partial class UserManagement
    {
        // Settings the calling program sets (GenerateConnectionString and the SQL helpers read them).
        public string StudentsServer = "";
        public string StudentsServerDataBaseName = "";
        public string StudentsServerUser = "";
        public string StudentsServerPassword = "";
        /// <summary>
        /// Timeouts in seconds; GetDomainAccounts gives CommandTimeOut to its command.
        /// </summary>
        public int ConnectionTimeOut = 15;
        public int CommandTimeOut = 30;
        public string ScriptName = "";
        public int MaxSQLRows = 10000;
        /// <summary>
        /// Read once when the instance is built from the machine's local offset, such as +01:00, so
        /// it does not follow a later daylight-saving change.
        /// </summary>
        public string TimeZoneOffsetString = DateTimeOffset.Now.ToString("zzz");

        public string sPicHash = "";
        public string EnCryptedKey = "";
        public string CountryCode = "";
        public int LocalNumberLength;
        public List<string> Parameters = new List<string>();
        public List<string> TablesCreated = new List<string>();
        /// <summary>
        /// Null until GetDomainAccount first needs it, then filled once from the database and
        /// reused; setting it back to null makes the next lookup reload.
        /// </summary>
        public List<DomainAccount> DomainAccounts;
        public List<MailAccount> MailAccounts = new List<MailAccount>();
        public bool UseLogFile;

        /// <summary>
        /// Negated character classes: each match is one character outside the allowed set, so
        /// replacing matches with an empty string strips them; in a b the space matches both
        /// patterns.
        /// </summary>
        public string NotAllowedMailNickNameChars = @"[^a-zA-Z0-9!#$%&'*+\-/=?^_`{|}~.]";
        public string NotAllowedPowershellVarChars = @"[^a-zA-Z0-9_]";

        /// <summary>
        /// Cached Students column reads, with a one-slot semaphore so only one holder at a time can
        /// work on them.
        /// </summary>
        private List<ValuesFromTable> valuesFromTable = new List<ValuesFromTable>();
        private SemaphoreSlim GetValueFromStudentsTableAsyncLock = new SemaphoreSlim(1);
        /// <summary>
        /// One-slot lock so concurrent Write2LogFileAsync calls cannot interleave their lines on
        /// the shared writer.
        /// </summary>
        private readonly SemaphoreSlim LogFileLock = new SemaphoreSlim(1);

        #region Log file
        public void CreateLogFile()
        {
            // Appends to ScriptName.log, or UserManagement.log when ScriptName is blank, in Path;
            // a null Path gives a bare file name, which resolves against the current directory.
            LogFile = new StreamWriter(System.IO.Path.Combine(Path ?? "", (string.IsNullOrWhiteSpace(ScriptName) ? "UserManagement" : ScriptName) + ".log"), true);
            UseLogFile = true;
        }

        public async Task Write2LogFileAsync(string Text, string Text2 = "", bool Error = false)
        {
            // Returns quietly before CreateLogFile or after CloseLogFileAsync, so callers may log
            // without checking first.
            if (LogFile == null) { return; }

            await LogFileLock.WaitAsync();
            try
            {
                // The line is the timestamp, Error when flagged, the text, then Text2 on a line of
                // its own if it is not blank; flushing after each line keeps the file current if
                // the process stops.
                await LogFile.WriteLineAsync(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + (Error ? " Error " : " ") + Text + (string.IsNullOrWhiteSpace(Text2) ? "" : Environment.NewLine + Text2));
                await LogFile.FlushAsync();
            }
            finally
            {
                // Released in finally so a failed write does not block later writers.
                LogFileLock.Release();
            }
        }

        public async Task CloseLogFileAsync()
        {
            if (LogFile == null) { return; }

            // Writes the closing line before disposing, and clears LogFile so later writes return
            // early and a second close does nothing.
            await Write2LogFileAsync("Program Ending");
            await LogFile.DisposeAsync();
            LogFile = null;
            UseLogFile = false;
        }

        /// <summary>
        /// CallerMemberName fills the omitted argument with the calling member's name; inside an
        /// async method that is the method's own name.
        /// </summary>
        public string GetActualAsyncMethodName([CallerMemberName] string MethodName = "")
        {
            return MethodName;
        }
        #endregion

        // Another instance of this program (ScriptName) runs already.
        public bool CheckIfProgramIsRunning()
        {
            // Only a count above 1 returns true; 0 or 1 give false.
            return CheckIfProgramIsRunningNumberOfTime() > 1;
        }

        // "/IniFilesName:<name>" on the command line runs only that ini file.
        public void SetIniFileFromParameters(IniFilesSetting IniFilesSetting)
        {
            var IniFileParameter = SetIniFileParameter();
            // A blank name keeps every ini file.
            if (string.IsNullOrWhiteSpace(IniFileParameter.Name)) { return; }

            // Keeps only files whose Name equals the parameter ignoring case, so school keeps
            // School; if none match, the list ends up empty.
            IniFilesSetting.IniFiles.RemoveAll(x => !x.Name.Equals(IniFileParameter.Name, StringComparison.OrdinalIgnoreCase));
        }

        public DomainAccount GetDomainAccount(string Domain)
        {
            if (DomainAccounts == null)
            {
                // Waits synchronously so callers need not be async; running the load on the thread
                // pool keeps its awaits off any captured synchronization context.
                DomainAccounts = Task.Run(async () => await GetDomainAccounts()).GetAwaiter().GetResult();
            }
            // Case-insensitive domain match; null when no account has that domain.
            return DomainAccounts.FirstOrDefault(x => x.Domain.Equals(Domain, StringComparison.OrdinalIgnoreCase));
        }

        public async Task<List<DomainAccount>> GetDomainAccounts()
        {
            var Result = new List<DomainAccount>();
            using (var LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync())
            {
                // Reads every row of DomainAccounts on the connection opened above.
                var Cmd = new SqlCommand("Select * From DomainAccounts", LocalSQLDBConnection) { CommandTimeout = CommandTimeOut };
                using (var Reader = await Cmd.ExecuteReaderAsync())
                {
                    while (Reader.Read())
                    {
                        Result.Add(new DomainAccount
                        {
                            ID = (int)Reader["DomainAccounts_ID"],
                            Description = Reader["Description"].ToString(),
                            Username = Reader["Username"].ToString(),
                            Password = DeCryptPasswordFromDBString(Reader["Password"].ToString()),
                            Domain = Reader["Domain"].ToString(),
                        });
                    }
                }
            }
            return Result;
        }

        // Password of the one user in Table (Username, InitialPassword) by the template's password settings (Settings).
        // The saved initial password is kept unless ResetPassword or NewPasswordEverytime; a new one is saved as initial password.
        public async Task<string> CreatePassword(DataRow Settings, DataTable Table, bool ResetPassword, SqlConnection LocalSQLDBConnection)
        {
            // Only the first row is used; an empty table throws here.
            var User = Table.Rows[0];
            // The stored password is kept only when one exists and neither ResetPassword nor the
            // template's NewPasswordEverytime asks for a new one.
            if (User["InitialPassword"] != DBNull.Value && !ResetPassword && !Convert.ToBoolean(Settings["NewPasswordEverytime"]))
            {
                return User["InitialPassword"].ToString();
            }

            // The template's counts replace every PasswordOptions default, so each column must
            // convert to an int.
            var Options = new PasswordOptions
            {
                MinimumLength = Convert.ToInt32(Settings["MinimumLength"]),
                MaximumLength = Convert.ToInt32(Settings["MaximumLength"]),
                RequireUppercaseCount = Convert.ToInt32(Settings["RequireUppercaseCount"]),
                RequireLowercaseCount = Convert.ToInt32(Settings["RequireLowercaseCount"]),
                RequireDigitCount = Convert.ToInt32(Settings["RequireDigitCount"]),
                RequireNonAlphanumericCount = Convert.ToInt32(Settings["RequireNonAlphanumericCount"]),
            };
            // A blank column keeps the default character set; DBNull.ToString is empty, so a null
            // column counts as blank too.
            if (Settings["UppercaseChars"].ToString() != "") { Options.Uppercase = Settings["UppercaseChars"].ToString(); }
            if (Settings["LowercaseChars"].ToString() != "") { Options.Lowercase = Settings["LowercaseChars"].ToString(); }
            if (Settings["DigitChars"].ToString() != "") { Options.Digit = Settings["DigitChars"].ToString(); }
            if (Settings["NonAlphanumericChars"].ToString() != "") { Options.NonAlphanumeric = Settings["NonAlphanumericChars"].ToString(); }

            // The result is pre-text, combo text, the generated part and post-text joined in that
            // order, and the generated part is skipped when MinimumLength is 0 or less: pre Sk,
            // empty combo, MinimumLength 0 and post 24 give Sk24.
            var Password = Settings["PasswordPreTextBox"].ToString() + Settings["PasswordComboBox"].ToString()
                + (Options.MinimumLength > 0 ? GeneratePassword(Options) : "")
                + Settings["PasswordPostTextBox"].ToString();
            // Throws when all four parts are empty, so an empty password is never saved.
            if (Password == "") { throw new Exception("No password settings for this template. Username = " + User["Username"]); }

            // Saving it as the initial password lets a later call without reset return this same
            // password.
            await SaveInitialPassword(User["Username"].ToString(), Password, LocalSQLDBConnection);
            return Password;
        }
    }
}
