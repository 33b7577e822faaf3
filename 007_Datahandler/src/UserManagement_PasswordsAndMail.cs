/*
 * Generates user passwords from per-template settings stored in SQL Server, saves and reads stored
 * passwords, and sends mail through SMTP or Microsoft Graph. The batch GeneratePassword loads each
 * student's primary template, then that template's PasswordSettings row. It hands each user to
 * CreatePassword in parallel tasks of up to 100 at a time. GeneratePassword(PasswordOptions)
 * places the required character classes at random positions, drawing from SecureRandomNext.
 * Methods that take an optional SqlConnection open their own when none is passed and close only
 * that one. Mail methods resolve an account from MailAccounts by ID and either throw or log on
 * send failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Management;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Graph.Models;
using ELDANOR.Common;
using ELDANOR.Data.Controllers;
using static ELDANOR.Data.Models.UserManagementDBEnum;
using Graph.API;

namespace UserManagement
{
    public partial class UserManagement
    {
        /// <summary>
        /// Shared cryptographic generator behind SecureRandomNext, and through it every random
        /// length, position and character picked below.
        /// </summary>
        private static readonly RandomNumberGenerator SecureRandom = RandomNumberGenerator.Create();

        /// <summary>
        /// Returns one username/password pair per student row found. Pairs are added as tasks
        /// finish, so their order need not follow UserNames or the query order.
        /// </summary>
        public async Task<List<KeyValuePair<string, string>>> GeneratePassword(List<string> UserNames, bool ResetPassword = false, SqlConnection LocalSQLDBConnection = null)
        {
            List<KeyValuePair<string, string>> Passwords = new List<KeyValuePair<string, string>>();
            // An empty list returns an empty result before any connection is opened.
            if (UserNames.Count==0)
            {
                return Passwords;
            }


            // When the caller passes no connection, one is opened here and closed before
            // returning; a caller-supplied connection is left open.
            SqlConnection LocalSQLDBConnection2 = LocalSQLDBConnection;
            if (LocalSQLDBConnection2 == null)
            {
                LocalSQLDBConnection2 = await Connect2SQLServerNoErrorHandlingAsync();
            }

            // The IN list is built by quoting each name and doubling embedded single quotes, e.g.
            // O'Hara becomes 'O''Hara'. Only rows whose TemplateNumber equals
            // PrimaryTemplateNumber are returned.
            SqlCommand cmd = new SqlCommand(@"
Select Distinct PrimaryTemplate, StudieNr As Username, InitialPassword
From Students
Where
(TemplateNumber = PrimaryTemplateNumber)
And (StudieNr In (" + string.Join(", ", UserNames.Select(x => "'"+x.Replace("'","''")+"'"))+"))" +
"\r\nOrder By StudieNr, PrimaryTemplate\r\n", LocalSQLDBConnection2)
            {
                CommandTimeout = CommandTimeOut
            };

            DataSet TempDatasetUsers = new DataSet();
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            await Task.Run(() => da.Fill(TempDatasetUsers));
            // With no matching rows, a request for a single user throws, while a multi-user
            // request returns the empty list.
            if (TempDatasetUsers.Tables[0].Rows.Count == 0)
            {
                if (LocalSQLDBConnection == null)
                {
                    LocalSQLDBConnection2.Close();
                }

                if (UserNames.Count==1)
                {
                    throw new Exception("No record exists in students table where PrimaryTemplate = Template for this user.");
                }
                return Passwords;
            }

            // Distinct PrimaryTemplate values, so each template's settings are queried once
            // however many users share it.
            DataTable TablePrimaryTemplate = TempDatasetUsers.Tables[0].DefaultView.ToTable( /*distinct*/ true, "PrimaryTemplate");

            // The left join keeps templates that have no PasswordSettings row, and IsNull turns
            // each missing setting into '' or 0 and NewPasswordEverytime into 'False'.
            cmd = new SqlCommand(@"
Select Template
, IsNull(PasswordSettings.PasswordPreTextBox, '') As PasswordPreTextBox
, IsNull(PasswordSettings.PasswordComboBox, '') As PasswordComboBox
, IsNull(PasswordSettings.PasswordPostTextBox, '') As PasswordPostTextBox

, IsNull(PasswordSettings.MinimumLength, 0) As MinimumLength
, IsNull(PasswordSettings.MaximumLength, 0) As MaximumLength
, IsNull(PasswordSettings.NewPasswordEverytime, 'False') As NewPasswordEverytime

, IsNull(PasswordSettings.RequireUppercaseCount, 0) As RequireUppercaseCount
, IsNull(PasswordSettings.UppercaseChars, '') As UppercaseChars
, IsNull(PasswordSettings.RequireLowercaseCount, 0) As RequireLowercaseCount
, IsNull(PasswordSettings.LowercaseChars, '') As LowercaseChars
, IsNull(PasswordSettings.RequireDigitCount, 0) As RequireDigitCount
, IsNull(PasswordSettings.DigitChars, '') As DigitChars
, IsNull(PasswordSettings.RequireNonAlphanumericCount, 0) As RequireNonAlphanumericCount
, IsNull(PasswordSettings.NonAlphanumericChars, '') As NonAlphanumericChars

, ConfigurationTable.PasswordSettings_ID
From ConfigurationTable
Left Join PasswordSettings On PasswordSettings.ID = ConfigurationTable.PasswordSettings_ID
Where
(Template In (" + string.Join(", ", TablePrimaryTemplate.AsEnumerable().Select(x => "'" + x["PrimaryTemplate"].ToString().Replace("'", "''") + "'")) + "))" + "\r\n", LocalSQLDBConnection2)
            {
                CommandTimeout = CommandTimeOut
            };

            da = new SqlDataAdapter(cmd);

            DataSet TempDatasetTemplates = new DataSet();
            await Task.Run(() => da.Fill(TempDatasetTemplates));

            List<Task> TaskList = new List<Task>();
            // Users are processed in chunks of 100 rows; with 250 users that is three rounds of
            // 100, 100 and 50 parallel tasks.
            List<List<DataRow>> Chunks = ChunkifyDataTable(TempDatasetUsers.Tables[0], 100);
            foreach (List<DataRow> Sender in Chunks)
            {
                // The list is reused per chunk, and the WhenAll below finishes a chunk before the
                // next starts, so at most 100 tasks run at once.
                TaskList.Clear();
                foreach (DataRow dr in Sender)
                {
                    var MyTask = Task.Run(async () =>
                    {
                        // Template names are matched case-insensitively against the settings rows.
                        DataRow Settings = TempDatasetTemplates.Tables[0].AsEnumerable().Where(x => x["Template"].ToString().ToLowerInvariant() == dr["PrimaryTemplate"].ToString().ToLowerInvariant()).FirstOrDefault();
                        if (Settings == null)
                        {
                            // Thrown inside the task, this surfaces from the await on Task.WhenAll
                            // and ends the whole call.
                            throw new Exception("Template did not exists in ConfigurationTable (1). PrimaryTemplate = " + dr["PrimaryTemplate"].ToString() + ". Task ended.");
                        }

                        // A one-row table with Username and a nullable InitialPassword is the
                        // shape CreatePassword receives for a user.
                        DataTable Table = new DataTable();
                        Table.Columns.Add("Username", typeof(string));

                        DataColumn dc = new DataColumn()
                        {
                            AllowDBNull = true,
                            DataType = typeof(string),
                            ColumnName = "InitialPassword",
                        };
                        Table.Columns.Add(dc);

                        DataRow NewRow2 = Table.NewRow();
                        NewRow2["Username"] = dr["Username"].ToString();

                        // A DBNull value reads as an empty string through ToString, so it also
                        // takes this branch and is stored as DBNull.
                        if (string.IsNullOrWhiteSpace(dr["InitialPassword"].ToString()) || dr["InitialPassword"] == null)
                        {
                            NewRow2["InitialPassword"] = DBNull.Value;
                        }
                        else
                        {
                            NewRow2["InitialPassword"] = dr["InitialPassword"].ToString();
                        }

                        Table.Rows.Add(NewRow2);

                        // Every task passes the same connection to CreatePassword.
                        string Password = await CreatePassword(Settings, Table, ResetPassword, LocalSQLDBConnection2);
                        // Tasks run in parallel and List is not thread-safe, so additions are
                        // serialized on the list itself.
                        lock (Passwords)
                        {
                            Passwords.Add(new KeyValuePair<string, string>(dr["Username"].ToString(), Password));
                        }
                    });

                    TaskList.Add(MyTask);
                }
                // Waits for the whole chunk; the first task exception is rethrown here.
                await Task.WhenAll(TaskList);
            }

            // Only a connection opened by this method is closed.
            if (LocalSQLDBConnection == null)
            {
                LocalSQLDBConnection2.Close();
            }
            return Passwords;
        }

        /// <summary>
        /// Generates one password for a user whose template is given directly. The settings query
        /// matches the batch one but without the Template column.
        /// </summary>
        public async Task<string> GeneratePassword(string UserName, string InitialPassword, string Template, bool ResetPassword, SqlConnection LocalSQLDBConnection = null)
        {
            SqlConnection LocalSQLDBConnection2 = LocalSQLDBConnection;
            if (LocalSQLDBConnection2 == null)
            {
                LocalSQLDBConnection2 = await Connect2SQLServerNoErrorHandlingAsync();
            }

            SqlCommand cmd = new SqlCommand(@"
Select IsNull(PasswordSettings.PasswordPreTextBox, '') As PasswordPreTextBox
, IsNull(PasswordSettings.PasswordComboBox, '') As PasswordComboBox
, IsNull(PasswordSettings.PasswordPostTextBox, '') As PasswordPostTextBox

, IsNull(PasswordSettings.MinimumLength, 0) As MinimumLength
, IsNull(PasswordSettings.MaximumLength, 0) As MaximumLength
, IsNull(PasswordSettings.NewPasswordEverytime, 'False') As NewPasswordEverytime

, IsNull(PasswordSettings.RequireUppercaseCount, 0) As RequireUppercaseCount
, IsNull(PasswordSettings.UppercaseChars, '') As UppercaseChars
, IsNull(PasswordSettings.RequireLowercaseCount, 0) As RequireLowercaseCount
, IsNull(PasswordSettings.LowercaseChars, '') As LowercaseChars
, IsNull(PasswordSettings.RequireDigitCount, 0) As RequireDigitCount
, IsNull(PasswordSettings.DigitChars, '') As DigitChars
, IsNull(PasswordSettings.RequireNonAlphanumericCount, 0) As RequireNonAlphanumericCount
, IsNull(PasswordSettings.NonAlphanumericChars, '') As NonAlphanumericChars

, ConfigurationTable.PasswordSettings_ID
From ConfigurationTable
Left Join PasswordSettings On PasswordSettings.ID = ConfigurationTable.PasswordSettings_ID
Where 
(Template = @Template)
", LocalSQLDBConnection2);
            // The template is passed as a parameter here rather than spliced into the SQL text.
            cmd.Parameters.AddWithValue("@Template", Template);
            cmd.CommandTimeout = CommandTimeOut;

            DataSet TempDataset = new DataSet();
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            // Unlike the batch overload, Fill runs synchronously on the calling thread.
            da.Fill(TempDataset);

            // An unknown template throws after closing any connection this method opened.
            if (TempDataset.Tables[0].Rows.Count == 0)
            {
                if (LocalSQLDBConnection == null)
                {
                    LocalSQLDBConnection2.Close();
                }

                throw new Exception("Template not found. Template = " + Template);
            }

            DataTable Table = new DataTable();
            Table.Columns.Add("Username", typeof(string));

            DataColumn dc = new DataColumn()
            {
                AllowDBNull = true,
                DataType = typeof(string),
                ColumnName = "InitialPassword",
            };
            Table.Columns.Add(dc);

            DataRow NewRow = Table.NewRow();
            NewRow["Username"] = UserName;

            if (string.IsNullOrWhiteSpace(InitialPassword) || InitialPassword == null)
            {
                NewRow["InitialPassword"] = DBNull.Value;
            }
            else
            {
                NewRow["InitialPassword"] = InitialPassword;
            }

            Table.Rows.Add(NewRow);

            // Only the first settings row is used if the template matches more than one.
            string Result = await CreatePassword(TempDataset.Tables[0].Rows[0], Table, ResetPassword, LocalSQLDBConnection2);

            if (LocalSQLDBConnection == null)
            {
                LocalSQLDBConnection2.Close();
            }
            return Result;
        }

        /// <summary>
        /// Returns Empty if nothing is found in db. 
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="ThrowException"></param>
        /// <param name="LocalSQLDBConnection"></param>
        /// <returns>Returns password.</returns>
        public async Task<string> GetDeCryptedPassword(string UserName, bool ThrowException, SqlConnection LocalSQLDBConnection = null)
        {
            // Returns the decrypted stored password for UserName, or an empty string or
            // ELDANORException when the user has no row, depending on ThrowException.
            SqlDataReader reader;
            // Falls back to the class-wide SQLDBConnection, which must already be open for
            // ExecuteReaderAsync to succeed.
            SqlCommand cmd = new SqlCommand("Select * from Passwords Where (UserName = @UserName)", LocalSQLDBConnection ?? SQLDBConnection)
            {
                CommandTimeout = CommandTimeOut
            };
            cmd.Parameters.AddWithValue("@UserName", UserName);

            reader = await cmd.ExecuteReaderAsync();
            // With no rows the reader is closed before throwing or returning, so the connection
            // can run later commands.
            if (!reader.HasRows)
            {
                reader.Close();
                if (ThrowException)
                {
                    throw new ELDANOR.ELDANORException("User not found", null, ELDANOR.ELDANORExceptionCode.UserNotFound);
                }
                return "";
            }

            // Only the first matching row is read; further rows for the same user are ignored.
            reader.Read();
            string encryptedPassword = reader["Password"].ToString();
            reader.Close();

            return DeCryptPasswordFromDBString(encryptedPassword);
        }

        /// <summary>
        /// Stores Password as the user's initial password in both UserInitialPasswords and
        /// Students.InitialPassword.
        /// </summary>
        public async Task SaveInitialPassword(string UserName, string Password, SqlConnection LocalSQLDBConnection = null)
        {
            SqlConnection LocalSQLDBConnection2 = LocalSQLDBConnection;
            if (LocalSQLDBConnection2 == null)
            {
                LocalSQLDBConnection2 = await Connect2SQLServerNoErrorHandlingAsync();
            }

            // One batch deletes any earlier row for the user before inserting, so this method
            // leaves a single row per user, then mirrors the value into Students.
            SqlCommand cmd = new SqlCommand(@"
Delete UserInitialPasswords Where
(UserName = @UserName)
Insert Into UserInitialPasswords (UserName, Password) Values (@UserName, @Password)
Update Students Set InitialPassword = @Password Where (StudieNr = @UserName)
", LocalSQLDBConnection2)
            {
                CommandTimeout = CommandTimeOut
            };
            cmd.Parameters.AddWithValue("@UserName", UserName);
            cmd.Parameters.AddWithValue("@Password", Password);

            await cmd.ExecuteNonQueryAsync();

            if (LocalSQLDBConnection == null)
            {
                LocalSQLDBConnection2.Close();
            }
        }

        /// <summary>
        /// Removes the user's saved initial password and sets Students.InitialPassword to Null.
        /// </summary>
        public async Task DeleteSavedInitialPassword(string UserName)
        {
            // Always opens its own connection, disposed in the finally block even when the command
            // fails.
            SqlConnection LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync();
            try
            {
                SqlCommand cmd = new SqlCommand(@"
Delete UserInitialPasswords Where
(UserName = @UserName)

Update Students Set InitialPassword = Null
From Students
Where (StudieNr = @UserName)
", LocalSQLDBConnection)
                {
                    CommandTimeout = CommandTimeOut
                };
                cmd.Parameters.AddWithValue("@UserName", UserName);

                await cmd.ExecuteNonQueryAsync();
            }
            finally
            {
                LocalSQLDBConnection?.Dispose();
            }
        }

        /// <param name="UserName"></param>
        /// <param name="Password"></param>
        /// <param name="PwdChangedDato"></param>
        /// <param name="NewSQLConnection"></param>
        /// <param name="Write2Log"></param>
        /// <param name="IgnoreSystemName"></param>
        /// <returns>true or false</returns>
        public async Task<bool> InsertPasswordIntoDB(string UserName, string Password, DateTime PwdChangedDato, SqlConnection NewSQLConnection, bool Write2Log, PasswordSystemsName IgnoreSystemName)
        {
            // Records a password change through SPSavePasswordChange. It returns true whenever it
            // returns at all; other SQL errors and non-SQL exceptions reach the caller.
            try
            {
                // The enum's description text is what the procedure receives as @IgnoreSystemName.
                string Filter = EnumHelper.GetEnumDescription(IgnoreSystemName);

                if (IgnoreSystemName == PasswordSystemsName.None)
                {
                    Filter = ""; // 0 is not found in enum table.
                }
                
                // Uses the caller's connection and a fixed 60-second timeout instead of
                // CommandTimeOut.
                SqlCommand cmd = new SqlCommand("SPSavePasswordChange")
                {
                    CommandType = CommandType.StoredProcedure,
                    Connection = NewSQLConnection,
                    CommandTimeout = 60

                };

                // Declared sizes cap the values sent: 50 characters for UserName, 100 for Password
                // and for the system name.
                cmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.NVarChar, 50));
                cmd.Parameters.Add(new SqlParameter("@Password", SqlDbType.NVarChar, 100));
                cmd.Parameters.Add(new SqlParameter("@ChangedDateTime", SqlDbType.DateTime));
                cmd.Parameters.Add(new SqlParameter("@IgnoreSystemName", SqlDbType.NVarChar, 100));

                cmd.Parameters["@UserName"].Value = UserName;
                cmd.Parameters["@Password"].Value = Password;
                cmd.Parameters["@ChangedDateTime"].Value = PwdChangedDato;
                cmd.Parameters["@IgnoreSystemName"].Value = Filter;

                await cmd.ExecuteNonQueryAsync();
                cmd.Dispose();
            }
            catch (SqlException SqlEx)
            {
                // Errors are examined in order and the first one decides the outcome; later errors
                // are never looked at.
                foreach (SqlError SQLError in SqlEx.Errors)
                {
                    // A case-insensitive "password was the same" message is treated as a
                    // non-error: it is logged only when Write2Log is set, and the method returns
                    // true.
                    if (SQLError.Message.ToLower().Contains("password was the same"))
                    {
                        if (Write2Log == false)
                        {
                            break;
                        }

                        await Write2LogFileAsync("(" + GetActualAsyncMethodName() + ") Username = " + UserName, SQLError.Message, false);
                        break;
                    }
                    else
                    {
                        // Any other error is logged as an error when Write2Log is set, then
                        // rethrown as a plain Exception carrying the SQL message and any inner
                        // exception.
                        if (Write2Log == true)
                        {
                            await Write2LogFileAsync("(" + GetActualAsyncMethodName() + ") SQL error - Set user password. Username = " + UserName, SQLError.Message, true);
                        }

                        if (SqlEx.InnerException!=null)
                        {
                            throw new Exception(SqlEx.Message, SqlEx.InnerException);
                        }
                        else
                        {
                            throw new Exception(SqlEx.Message);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a password of random length, placing each required character class at distinct
        /// random positions and filling the rest from allChars.
        /// </summary>
        public string GeneratePassword(PasswordOptions opts)
        {
            int len = opts.MinimumLength;
            if (opts.MinimumLength < opts.MaximumLength)
            {
                // SecureRandomNext(min - 1, max) yields min-1..max-1, so adding 1 gives min..max
                // inclusive; min 8, max 12 gives 8 to 12. When min >= max the length is
                // MinimumLength.
                len = SecureRandomNext(opts.MinimumLength - 1, opts.MaximumLength) + 1;
            }

            // Total required characters across all four classes; a length shorter than this throws
            // before any positions are drawn.
            int reqLen = opts.RequireLowercaseCount + opts.RequireUppercaseCount + opts.RequireDigitCount + opts.RequireNonAlphanumericCount;

            if (len < reqLen)
            {
                throw new ArgumentException(
                    string.Format("Required length {0} is lower than required count {1}", len, reqLen));
            }

            string allChars = opts.allChars;

            string genPasswd = "";
            // Pool of free positions 0..len-1. Each draw removes one position, so no two required
            // characters share a position.
            var indexSet = new List<int>();
            for (int i = 0; i < len; i++)
            {
                indexSet.Add(i);
            }

            var randUpIndexSet = new List<int>();
            // E.g. len 10 with 2 uppercase and 2 digits takes 4 positions from the pool, leaving 6
            // for allChars.
            for (int i = 0; i < opts.RequireUppercaseCount; i++)
            {
                randUpIndexSet.Add(PasswordGetRandomValue(indexSet));
            }

            var randLowIndexSet = new List<int>();
            for (int i = 0; i < opts.RequireLowercaseCount; i++)
            {
                randLowIndexSet.Add(PasswordGetRandomValue(indexSet));
            }

            var randDigitIndexSet = new List<int>();
            for (int i = 0; i < opts.RequireDigitCount; i++)
            {
                randDigitIndexSet.Add(PasswordGetRandomValue(indexSet));
            }

            var randNonAlpanumIndexSet = new List<int>();
            for (int i = 0; i < opts.RequireNonAlphanumericCount; i++)
            {
                randNonAlpanumIndexSet.Add(PasswordGetRandomValue(indexSet));
            }

            // The position sets are disjoint, so the branch order does not change which class a
            // position gets.
            for (int i = 0; i < len; i++)
            {
                if (randLowIndexSet.Contains(i))
                {
                    genPasswd += PasswordGetRandomChar(opts.Lowercase);
                }
                else if (randUpIndexSet.Contains(i))
                {
                    genPasswd += PasswordGetRandomChar(opts.Uppercase);
                }
                else if (randDigitIndexSet.Contains(i))
                {
                    genPasswd += PasswordGetRandomChar(opts.Digit);
                }
                else if (randNonAlpanumIndexSet.Contains(i))
                {
                    genPasswd += PasswordGetRandomChar(opts.NonAlphanumeric);
                }
                else
                {
                    genPasswd += PasswordGetRandomChar(allChars);
                }
            }

            return genPasswd;
        }

        /// <summary>
        /// Returns one uniformly chosen character. An empty string makes SecureRandomNext return 0,
        /// and indexing the empty array then throws IndexOutOfRangeException.
        /// </summary>
        private string PasswordGetRandomChar(string fullString)
        {
            int randomIndex = SecureRandomNext(0, fullString.Length);
            char ch = fullString.ToCharArray()[randomIndex];
            return ch.ToString();
        }

        /// <summary>
        /// Picks a random element and removes it from the list, so the caller's pool shrinks by one
        /// per call.
        /// </summary>
        private int PasswordGetRandomValue(List<int> posArray)
        {
            int randomIndex = SecureRandomNext(0, posArray.Count);
            int value = posArray[randomIndex];
            posArray.RemoveAt(randomIndex);

            return value;
        }

        /// <summary>
        /// Returns a uniform integer in [minValue, maxValue), or minValue when the range is empty
        /// or negative.
        /// </summary>
        private static int SecureRandomNext(int minValue, int maxValue)
        {
            if (maxValue <= minValue)
            {
                return minValue;
            }

            uint range = (uint)(maxValue - minValue);
            // Rejection sampling: values at or above the largest multiple of range are redrawn, so
            // value % range has no bias. For range 5, uint.MaxValue % 5 is 0, so limit is
            // uint.MaxValue and only that single value is rejected.
            uint limit = uint.MaxValue - (uint.MaxValue % range);
            byte[] buffer = new byte[4];
            uint value;
            do
            {
                SecureRandom.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            } while (value >= limit);

            return (int)(minValue + (value % range));
        }

        /// <summary>
        /// Mails an error report to the account configured as GlobalMailAddress, appending the
        /// first CustomerID to the subject.
        /// </summary>
        public async Task SendGlobalErrorMail(string MailSubject, string MailBody)
        {
            if (string.IsNullOrWhiteSpace(MailBody))
            {
                return;
            }

            // Silently skipped when the body is blank or the shared connection is missing or not
            // open.
            if (SQLDBConnection == null || SQLDBConnection.State != ConnectionState.Open)
            {
                return;
            }

            // Two result sets come back in order: Tables[0] holds the mail account ID and
            // Tables[1] the customer ID.
            SqlCommand cmd = new SqlCommand(@"
Select GlobalMailAddress From Table_DatabaseInformation Where GlobalMailAddress Is Not Null

Select Top 1 CustomerID From LicenseKeys
", SQLDBConnection)
            {
                CommandTimeout = CommandTimeOut
            };

            DataSet TempDataset = new DataSet();

            SqlDataAdapter da = new SqlDataAdapter(cmd);
            await Task.Run(() => { return da.Fill(TempDataset); });

            // No configured global address means no mail is sent.
            if (TempDataset.Tables[0].Rows.Count == 0)
            {
                return;
            }

            // GlobalMailAddress holds a MailAccounts ID; First throws InvalidOperationException
            // when no account has that ID.
            ELDANOR.Common.MailAccount TempMailAccount = MailAccounts.First(x => x.ID == (int)TempDataset.Tables[0].Rows[0]["GlobalMailAddress"]);

            // Assumes LicenseKeys has at least one row; an empty table makes Rows[0] throw.
            int CustomerID = (int)TempDataset.Tables[1].Rows[0]["CustomerID"];

            MailSubject += " - " + CustomerID.ToString();

            // Sent with ThrowError false, so a failed send is logged rather than thrown.
            await SendMailAsync(TempMailAccount.ID, TempMailAccount.MailAccountFrom, TempMailAccount.MailAccountTo, MailSubject, MailBody, false);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="FromUser"></param>
        /// <param name="ToUser"></param>
        /// <param name="MessageSubject"></param>
        /// <param name="MessageBody"></param>
        public async Task SendMailAsync(int MailID, string FromUser, string ToUser, string MessageSubject, string MessageBody, bool ThrowError)
        {
            // Builds an HTML message and sends it through the account MailID. A blank body,
            // recipient or sender returns without sending.
            if (string.IsNullOrWhiteSpace(MessageBody) || string.IsNullOrWhiteSpace(ToUser) || string.IsNullOrWhiteSpace(FromUser))
            {
                return;
            }

            // Line breaks right after a br tag are removed first, so "a<br />\r\nb\r\nc" becomes
            // "a<br>b<br>c" rather than gaining a double break.
            MessageBody = MessageBody.Replace("<br>" + Environment.NewLine, "<br>");
            MessageBody = MessageBody.Replace("<br />" + Environment.NewLine, "<br>");
            MessageBody = MessageBody.Replace("</br>" + Environment.NewLine, "<br>");
            MessageBody = MessageBody.Replace(Environment.NewLine, "<br>");
            // Every CR and LF is removed from the subject, so it stays on one line.
            MessageSubject = MessageSubject.Replace(Environment.NewLine, "").Replace("\n", "").Replace("\r", "").Replace(Environment.NewLine, "");

            MailMessage Email = new MailMessage(FromUser, ToUser, MessageSubject, MessageBody)
            {
                IsBodyHtml = true
            };

            await SendMailAsync(Email, MailID, ThrowError);
        }

        /// <summary>
        /// Sends a prepared message through the account whose ID is MailID, by Graph when UseGraph
        /// is set, otherwise by SMTP.
        /// </summary>
        public async Task SendMailAsync(MailMessage Email, int MailID, bool ThrowError)
        {
            // First throws InvalidOperationException when no account has this ID.
            var MyMail = MailAccounts.First(x=>(int)x.ID == MailID);
            
            if (MyMail.UseGraph)
            {
                await SendMailAsyncGraph(Email, MyMail, ThrowError);
                return;
            }
            // else smtp

            SmtpClient smtpClient = new SmtpClient();

            try
            {
                // Port, SSL, credentials and host all come from the selected MailAccount.
                smtpClient.Port = MyMail.PortNumber;
                smtpClient.EnableSsl = MyMail.UseSSL;
                smtpClient.Credentials = new NetworkCredential(MyMail.MailServerUserName, MyMail.MailServerPassword);
                smtpClient.Host = MyMail.MailServer;

                smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;

                await smtpClient.SendMailAsync(Email);
            }
            catch (Exception e)
            {
                // With ThrowError the original exception is rethrown with its stack trace.
                if (ThrowError)
                {
                    throw;
                }
                else
                {
                    // Otherwise the failure goes to the log file when UseLogFile is set, or to the
                    // event log. The inner message is added only when it differs from the outer
                    // one.
                    if (UseLogFile)
                    {
                        await Write2LogFileAsync("(" + GetActualAsyncMethodName() + ") Error", e.Message + (e.InnerException != null ? e.InnerException.Message != e.Message ? Environment.NewLine + "InnerException = " + e.InnerException.Message : "" : ""));
                    }
                    else
                    {
                        objEventLog.WriteEntry("(" + GetActualAsyncMethodName() + ") " + ScriptName + " Error" + Environment.NewLine + e.Message + (e.InnerException != null ? e.InnerException.Message != e.Message ? Environment.NewLine + "InnerException = " + e.InnerException.Message : "" : ""), EventLogEntryType.Error);
                    }
                }
            }
        }


        /// <summary>
        /// Sends the message through Microsoft Graph as MailAccountFrom, with the same throw-or-log
        /// handling as the SMTP path.
        /// </summary>
        private async Task SendMailAsyncGraph(MailMessage Email, ELDANOR.Common.MailAccount MailAccount, bool ThrowError)
        {
            // For Graph accounts, MailServerUserName, MailServerPassword and MailServer are read
            // as client ID, client secret and tenant ID.
            GraphClient graphClient = new GraphClient(new ConnectionSettings() {ClientId = MailAccount.MailServerUserName, ClientSecret = MailAccount.MailServerPassword, TenantId = MailAccount.MailServer});
            var u = new Users(graphClient.graphClient);
            // Subject and Body are sent as HTML, and the sent copy is not saved to Sent Items.
            var request = new Microsoft.Graph.Users.Item.SendMail.SendMailPostRequestBody
            {
                Message = new Microsoft.Graph.Models.Message
                {
                    Subject = Email.Subject,
                    Body = new Microsoft.Graph.Models.ItemBody
                    {
                        ContentType = Microsoft.Graph.Models.BodyType.Html,
                        Content = Email.Body,
                    },
                    ToRecipients = new List<Microsoft.Graph.Models.Recipient>(),
                },
                SaveToSentItems = false
            };

            // Only To addresses are copied into the Graph message.
            foreach (MailAddress ToEmail in Email.To)
            {
                request.Message.ToRecipients.Add(new Microsoft.Graph.Models.Recipient
                {
                    EmailAddress = new Microsoft.Graph.Models.EmailAddress
                    {
                        Address = ToEmail.Address,
                    },
                });
            }

            // Each linked resource in every alternate view becomes a file attachment named by its
            // ContentId.
            foreach (AlternateView ToAlternateViews in Email.AlternateViews)
            {
                foreach (System.Net.Mail.LinkedResource ToLinkedResources in ToAlternateViews.LinkedResources)
                {
                    var File = new FileAttachment()
                    {
                        OdataType = "#microsoft.graph.fileAttachment",
                        Name = ToLinkedResources.ContentId,
                    };

                    // The resource stream is read from its current position into a byte array for
                    // ContentBytes.
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Copy the source stream to the destination stream
                        ToLinkedResources.ContentStream.CopyTo(ms);

                        File.ContentBytes = ms.ToArray();

                    }

                    // The attachment list is created only when the first attachment appears, so
                    // messages without resources send none.
                    if (request.Message.Attachments == null)
                    {
                        request.Message.Attachments = new List<Microsoft.Graph.Models.Attachment>();
                    }

                    request.Message.Attachments.Add(File);
                } 
            }

            try
            {
                // Graph and network failures surface here and follow the same ThrowError handling
                // as SMTP.
                await u.SendMail(MailAccount.MailAccountFrom, request);
            }
            catch (Exception e)
            {
                if (ThrowError)
                {
                    throw;
                }
                else
                {
                    if (UseLogFile)
                    {
                        await Write2LogFileAsync("(" + GetActualAsyncMethodName() + ") Error", e.Message + (e.InnerException != null ? e.InnerException.Message != e.Message ? Environment.NewLine + "InnerException = " + e.InnerException.Message : "" : ""));
                    }
                    else
                    {
                        objEventLog.WriteEntry("(" + GetActualAsyncMethodName() + ") " + ScriptName + " Error" + Environment.NewLine + e.Message + (e.InnerException != null ? e.InnerException.Message != e.Message ? Environment.NewLine + "InnerException = " + e.InnerException.Message : "" : ""), EventLogEntryType.Error);
                    }
                }
            }
        }
    }
}
