/*
 * Reads and writes one user's contact, profile and course data in SQL Server through a connection
 * supplied by the caller, which is never opened or closed here. GetUserInfo runs an embedded SQL
 * resource and folds every returned row into a single UserInfoItem. SaveUserInfo and
 * UpdateUserInfo each validate the phone numbers and e-mails first, so bad input throws before any
 * SQL runs. Each then builds one multi-statement batch: an update of Students, an update-or-insert
 * of ActivitiesSMSPhoneNumbers and, when requested, an update-or-insert of
 * ExportUserInfoToAdminSystems. That batch is sent in a single ExecuteNonQuery. UpdateUserInfo may
 * call GetUserInfo to fill in values its command leaves null, while GetUserCourses,
 * GetUserInfoSettings and GetPrivateMail are independent reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Microsoft.Data.SqlClient;
using ELDANOR.Common;
using ELDANOR.Data.Controllers.SqlBuilder.Statements;
using ELDANOR.Data.Controllers.SqlBuilder.Statements.Insert;
using ELDANOR.Data.Controllers.SqlBuilder.Statements.Update;
using ELDANOR.Data.Models;
using ELDANOR.Data.Utilities;

namespace ELDANOR.Data.Controllers
{
    public static class Userinfo
    {
        /// <summary>
        /// Få informasjonene til denne brukeren
        /// </summary>
        /// <param name="localSqlConnection"></param>
        /// <param name="username"></param>
        /// <returns></returns>
        public static UserInfoItem GetUserInfo(DbConnection localSqlConnection, string username)
        {
            // username is rewritten in place before it is used, so both the @username parameter
            // and the Username returned at the end carry the processed value rather than the raw
            // argument.
            SqlHandler.InjectProtect(ref username);

            // Default UserInfoItem
            var userInfoObject = new UserInfoItem();

            // Les fra SQL
            var sqlString = Helper.LoadResourceAsString("Userinfo.GetUserInfo.sql");
            // The command text comes from the embedded Userinfo.GetUserInfo.sql resource, and its
            // only input is the @username parameter added below.
            var localSqlCommand = localSqlConnection.CreateCommand();
            localSqlCommand.CommandText = sqlString;
            localSqlCommand.Parameters.Add(new SqlParameter
            {
                ParameterName = "@username",
                Value = username,
                SqlDbType = SqlDbType.NVarChar
            });
            // Every row of the first result table is merged into one object. Fields tested against
            // null are filled while still null, and fields tested against "" are filled only while
            // they still hold exactly the empty string. For guarded fields the first non-empty
            // value wins: rows giving MobilePhone "", "9123", "9999" leave "9123". With zero rows
            // nothing here runs and only Username is set.
            foreach (DataRow row in SqlHandler.FillDataSet(localSqlCommand).Tables[0].Rows)
            {
                // fyll i
                if (!string.IsNullOrEmpty(row["MobilePhone"].ToString()) && userInfoObject.MobilePhone == null)
                {
                    userInfoObject.MobilePhone = row["MobilePhone"].ToString();
                }

                if (!string.IsNullOrEmpty(row["PrivateMobilePhone"].ToString()) &&
                    userInfoObject.PrivateMobilePhone == null)
                {
                    userInfoObject.PrivateMobilePhone = row["PrivateMobilePhone"].ToString();
                }

                if (!string.IsNullOrEmpty(row["PhoneNumber"].ToString()) && userInfoObject.PhoneNumber == null)
                {
                    userInfoObject.PhoneNumber = row["PhoneNumber"].ToString();
                }

                if (!string.IsNullOrEmpty(row["WorkPhoneNumber"].ToString()) && userInfoObject.WorkPhoneNumber == null)
                {
                    userInfoObject.WorkPhoneNumber = row["WorkPhoneNumber"].ToString();
                }

                if (!string.IsNullOrEmpty(row["WorkMobilePhone"].ToString()) && userInfoObject.WorkMobilePhone == null)
                {
                    userInfoObject.WorkMobilePhone = row["WorkMobilePhone"].ToString();
                }

                if (!string.IsNullOrEmpty(row["PrivateMail"].ToString()) && userInfoObject.PrivateMail == null)
                {
                    userInfoObject.PrivateMail = row["PrivateMail"].ToString();
                }

                if (!string.IsNullOrEmpty(row["WorkMail"].ToString()) && userInfoObject.WorkMail == null)
                {
                    userInfoObject.WorkMail = row["WorkMail"].ToString();
                }

                if (!string.IsNullOrEmpty(row["OtherInfo"].ToString()) && userInfoObject.OtherInfo == null)
                {
                    userInfoObject.OtherInfo = row["OtherInfo"].ToString();
                }

                if (!string.IsNullOrEmpty(row["FirstName"].ToString()) && userInfoObject.FirstName == "")
                {
                    userInfoObject.FirstName = row["FirstName"].ToString();
                }

                if (!string.IsNullOrEmpty(row["LastName"].ToString()) && userInfoObject.LastName == "")
                {
                    userInfoObject.LastName = row["LastName"].ToString();
                }

                if (!string.IsNullOrEmpty(row["Address"].ToString()) && userInfoObject.Address == "")
                {
                    userInfoObject.Address = row["Address"].ToString();
                }

                if (!string.IsNullOrEmpty(row["Place"].ToString()) && userInfoObject.Place == "")
                {
                    userInfoObject.Place = row["Place"].ToString();
                }

                if (!string.IsNullOrEmpty(row["ZipCode"].ToString()) && userInfoObject.ZipCode == "")
                {
                    userInfoObject.ZipCode = row["ZipCode"].ToString();
                }

                if (!string.IsNullOrEmpty(row["City"].ToString()) && userInfoObject.City == "")
                {
                    userInfoObject.City = row["City"].ToString();
                }

                // The start and end dates have no "already set" guard, so each row with a non-null
                // date overwrites the previous one and the last such row wins.
                if (row["StartDate"] != DBNull.Value)
                {
                    userInfoObject.StartDateTime = (DateTime?)row["StartDate"];
                }

                if (row["EndDate"] != DBNull.Value)
                {
                    userInfoObject.EndDateTime = (DateTime?)row["EndDate"];
                }

                if (!string.IsNullOrEmpty(row["SchoolCommunityHomeRoomNumber"].ToString()) &&
                    userInfoObject.SchoolCommunityHomeRoomNumber == "")
                {
                    userInfoObject.SchoolCommunityHomeRoomNumber = row["SchoolCommunityHomeRoomNumber"].ToString();
                }

                // A non-null date from a later row overwrites the stored one unless the stored
                // value equals DateTime.MinValue, in which case it is kept.
                if (row["SchoolCommunityHomeStartDate"] != DBNull.Value &&
                    (userInfoObject.SchoolCommunityHomeStartDateTime == null ||
                     userInfoObject.SchoolCommunityHomeStartDateTime != DateTime.MinValue))
                {
                    userInfoObject.SchoolCommunityHomeStartDateTime = (DateTime?)row["SchoolCommunityHomeStartDate"];
                }

                if (row["SchoolCommunityHomeEndDate"] != DBNull.Value &&
                    (userInfoObject.SchoolCommunityHomeEndDateTime == null ||
                     userInfoObject.SchoolCommunityHomeEndDateTime != DateTime.MinValue))
                {
                    userInfoObject.SchoolCommunityHomeEndDateTime = (DateTime?)row["SchoolCommunityHomeEndDate"];
                }


                if (!string.IsNullOrEmpty(row["BirthDay"].ToString()) && userInfoObject.BirthDay == "")
                {
                    userInfoObject.BirthDay = row["BirthDay"].ToString();
                }


                // A row is only read while the flag is still false, so the result is true as soon
                // as any row holds true. The cast assumes the column is a bit.
                if (!string.IsNullOrEmpty(row["NeverReceiveSMS"].ToString()) && !userInfoObject.NeverReceiveSms)
                {
                    userInfoObject.NeverReceiveSms = (bool)row["NeverReceiveSMS"];
                }

                // The setting is taken from rows while it is still 0, so the first non-zero value
                // wins. A row holding 0 leaves it open for later rows.
                if (!string.IsNullOrEmpty(row["PicturePrivacySetting"].ToString()) &&
                    userInfoObject.PicturePrivacySetting == 0)
                {
                    userInfoObject.PicturePrivacySetting = (int)row["PicturePrivacySetting"];
                }

                // UniLogin has no guard, so the last row with a non-empty value wins.
                if (!string.IsNullOrEmpty(row["UniLogin"].ToString()))
                {
                    userInfoObject.UniLogin = row["UniLogin"].ToString();
                }

                // This is stamped once per row, so it is only set when the query returned at least
                // one row.
                userInfoObject.VerifiedDate = DateTime.Now;

                if (!string.IsNullOrEmpty(row["EmployeeDegree"].ToString()) && userInfoObject.EmployeeDegree == "")
                {
                    userInfoObject.EmployeeDegree = row["EmployeeDegree"].ToString();
                }

                if (!string.IsNullOrEmpty(row["DepartmentName"].ToString()) && userInfoObject.DepartmentName == "")
                {
                    userInfoObject.DepartmentName = row["DepartmentName"].ToString();
                }

                if (!string.IsNullOrEmpty(row["CardId"].ToString()) && userInfoObject.CardId == "")
                {
                    userInfoObject.CardId = row["CardId"].ToString();
                }

                if (!string.IsNullOrEmpty(row["Internship_CategoryCode"].ToString()) &&
                    userInfoObject.InternshipCategoryCode == "")
                {
                    userInfoObject.InternshipCategoryCode = row["Internship_CategoryCode"].ToString();
                }
            }

            userInfoObject.Username = username;

            return userInfoObject;
        }

        /// <summary>
        /// Writes the item's contact fields as hand-built SQL text. Strings go through parameters,
        /// while NeverReceiveSms, PicturePrivacySetting and LanguageId are written into the text
        /// through ToString. A bool becomes 'True' or 'False', which SQL Server converts to a bit.
        /// A null field leaves its column untouched, and an empty string is written as "".
        /// </summary>
        public static void SaveUserInfo(
            DbConnection localSqlConnection, UserInfoItem userInfoObject,
            bool exportToAdminSystem, bool userInfoLicense)
        {
            // Mails are trimmed before validation, so surrounding spaces neither fail
            // Helper.IsEmail nor reach the database.
            userInfoObject.PrivateMail = userInfoObject.PrivateMail?.Trim();
            userInfoObject.WorkMail = userInfoObject.WorkMail?.Trim();

            var sb = new StringBuilder();

            // Without the licence these four fields become null. They then drop out of hasValue
            // and out of every SET list, so their stored values stay as they are.
            if (!userInfoLicense)
            {
                userInfoObject.WorkPhoneNumber = null;
                userInfoObject.WorkMail = null;
                userInfoObject.PhoneNumber = null;
                userInfoObject.PrivateMail = null;
            }

            // hasValue is taken before phone validation. ValidatePhoneNumber only returns null for
            // null input, so validation cannot change the outcome. An empty string counts as a
            // value here.
            var hasValue = userInfoObject.WorkPhoneNumber != null || userInfoObject.PrivateMobilePhone != null
                                                                  || userInfoObject.PhoneNumber != null ||
                                                                  userInfoObject.PrivateMail != null
                                                                  || userInfoObject.WorkMobilePhone != null ||
                                                                  userInfoObject.WorkMail != null
                                                                  || userInfoObject.OtherInfo != null;

            // Each call may rewrite a leading "00" to "+", and throws ELDANORException on an
            // invalid number. The mail checks below throw FormatException instead.
            userInfoObject.PrivateMobilePhone =
                ValidatePhoneNumber(userInfoObject.PrivateMobilePhone, "PrivateMobilePhone");
            userInfoObject.PhoneNumber = ValidatePhoneNumber(userInfoObject.PhoneNumber, "PhoneNumber");
            userInfoObject.WorkMobilePhone = ValidatePhoneNumber(userInfoObject.WorkMobilePhone, "WorkMobilePhone");
            userInfoObject.WorkPhoneNumber = ValidatePhoneNumber(userInfoObject.WorkPhoneNumber, "WorkPhoneNumber");

            if (!string.IsNullOrEmpty(userInfoObject.PrivateMail) && !Helper.IsEmail(userInfoObject.PrivateMail))
            {
                throw new FormatException("PrivateMail: " + userInfoObject.PrivateMail +
                                          " was not in a correct format");
            }

            if (!string.IsNullOrEmpty(userInfoObject.WorkMail) && !Helper.IsEmail(userInfoObject.WorkMail))
            {
                throw new FormatException("WorkMail: " + userInfoObject.WorkMail + " was not in a correct format");
            }

            // The export upsert is an UPDATE followed by an INSERT that runs only when @@ROWCOUNT
            // shows no row was updated. The non-short-circuit & still gives the plain logical AND
            // of two bools.
            if (exportToAdminSystem & hasValue)
            {
                sb.AppendLine("Update ExportUserInfoToAdminSystems SET");
                sb.AppendLine(" DateTimeStamp = GETDATE(),");
                if (userInfoObject.WorkPhoneNumber != null)
                {
                    sb.AppendLine("WorkPhoneNumber = @WorkPhoneNumber,");
                }

                if (userInfoObject.PrivateMobilePhone != null)
                {
                    sb.AppendLine("PrivateMobilePhone = @PrivateMobilePhone,");
                }

                if (userInfoObject.PhoneNumber != null)
                {
                    sb.AppendLine("PhoneNumber = @PhoneNumber,");
                }

                if (userInfoObject.PrivateMail != null)
                {
                    sb.AppendLine("PrivateMail = @PrivateMail,");
                }

                if (userInfoObject.WorkMobilePhone != null)
                {
                    sb.AppendLine("WorkMobilePhone = @WorkMobilePhone,");
                }

                if (userInfoObject.WorkMail != null)
                {
                    sb.AppendLine("WorkMail = @WorkMail,");
                }

                if (userInfoObject.OtherInfo != null)
                {
                    sb.AppendLine("OtherInfo = @OtherInfo,");
                }

                // Each column line ends with "," plus Environment.NewLine, so the character just
                // before the final newline is the trailing comma. For "OtherInfo =
                // @OtherInfo,\r\n" this leaves "OtherInfo = @OtherInfo\r\n". hasValue guarantees
                // at least one such line exists.
                sb.Remove(sb.Length - Environment.NewLine.Length - 1, 1);
                sb.AppendLine("Where UserName = @Username");

                // The INSERT column list must list the same fields in the same order as the VALUES
                // list built below, so both follow the same seven null checks.
                sb.AppendLine("IF @@ROWCOUNT=0 ");
                sb.AppendLine("INSERT INTO ExportUserInfoToAdminSystems");
                sb.AppendLine("(DateTimeStamp,");
                sb.AppendLine("UserName,");
                if (userInfoObject.WorkPhoneNumber != null)
                {
                    sb.AppendLine("WorkPhoneNumber,");
                }

                if (userInfoObject.PrivateMobilePhone != null)
                {
                    sb.AppendLine("PrivateMobilePhone,");
                }

                if (userInfoObject.PhoneNumber != null)
                {
                    sb.AppendLine("PhoneNumber,");
                }

                if (userInfoObject.PrivateMail != null)
                {
                    sb.AppendLine("PrivateMail,");
                }

                if (userInfoObject.WorkMobilePhone != null)
                {
                    sb.AppendLine("WorkMobilePhone,");
                }

                if (userInfoObject.WorkMail != null)
                {
                    sb.AppendLine("WorkMail,");
                }

                if (userInfoObject.OtherInfo != null)
                {
                    sb.AppendLine("OtherInfo,");
                }

                // This removes the trailing comma of the last column name before the list is
                // closed.
                sb.Remove(sb.Length - Environment.NewLine.Length - 1, 1);
                sb.AppendLine(")");

                sb.AppendLine("VALUES");
                sb.AppendLine("(GETDATE(),");
                sb.AppendLine("@Username,");
                if (userInfoObject.WorkPhoneNumber != null)
                {
                    sb.AppendLine("@WorkPhoneNumber,");
                }

                if (userInfoObject.PrivateMobilePhone != null)
                {
                    sb.AppendLine("@PrivateMobilePhone,");
                }

                if (userInfoObject.PhoneNumber != null)
                {
                    sb.AppendLine("@PhoneNumber,");
                }

                if (userInfoObject.PrivateMail != null)
                {
                    sb.AppendLine("@PrivateMail,");
                }

                if (userInfoObject.WorkMobilePhone != null)
                {
                    sb.AppendLine("@WorkMobilePhone,");
                }

                if (userInfoObject.WorkMail != null)
                {
                    sb.AppendLine("@WorkMail,");
                }

                if (userInfoObject.OtherInfo != null)
                {
                    sb.AppendLine("@OtherInfo,");
                }

                // This removes the trailing comma of the last value before the VALUES list is
                // closed.
                sb.Remove(sb.Length - Environment.NewLine.Length - 1, 1);
                sb.AppendLine(")");
            }

            // The Students update always runs, even without contact values, because the two
            // settings after it are always written. PrivateMobilePhone fills both MobilePhone and
            // PrivateMobilePhone.
            sb.AppendLine("UPDATE Students SET ");
            if (hasValue)
            {
                if (userInfoObject.WorkPhoneNumber != null)
                {
                    sb.AppendLine("WorkPhoneNumber = @WorkPhoneNumber,");
                }

                if (userInfoObject.PrivateMobilePhone != null)
                {
                    sb.AppendLine("MobilePhone = @PrivateMobilePhone,");
                    sb.AppendLine("PrivateMobilePhone = @PrivateMobilePhone,");
                }

                if (userInfoObject.PhoneNumber != null)
                {
                    sb.AppendLine("PhoneNumber = @PhoneNumber,");
                }

                if (userInfoObject.PrivateMail != null)
                {
                    sb.AppendLine("PrivateMail = @PrivateMail,");
                }

                if (userInfoObject.WorkMobilePhone != null)
                {
                    sb.AppendLine("WorkMobilePhone = @WorkMobilePhone,");
                }

                if (userInfoObject.WorkMail != null)
                {
                    sb.AppendLine("WorkMail = @WorkMail,");
                }

                if (userInfoObject.OtherInfo != null)
                {
                    sb.AppendLine("OtherInfo = @OtherInfo,");
                }
            }

            // Every optional line above ends with a comma, and this line always follows them, so
            // no comma needs to be removed here.
            sb.AppendLine(" NeverReceiveSMS = '" + userInfoObject.NeverReceiveSms.ToString() +
                          "', PicturePrivacySetting = '" + userInfoObject.PicturePrivacySetting.ToString() +
                          "' WHERE STUDIENR=@Username");

            // The blank line only separates statements inside the batch.
            sb.AppendLine("");

            // Unlike the Students update, this one skips empty strings as well as nulls, so an
            // empty phone or mail never overwrites a stored one here.
            sb.AppendLine("UPDATE ActivitiesSMSPhoneNumbers SET ");
            if (hasValue)
            {
                if (!string.IsNullOrEmpty(userInfoObject.PrivateMobilePhone))
                {
                    sb.AppendLine("PhoneNumber=@PrivateMobilePhone,");
                }

                if (!string.IsNullOrEmpty(userInfoObject.PrivateMail))
                {
                    sb.AppendLine("Email=@PrivateMail,");
                }
            }

            sb.AppendLine("NeverReceiveSMS='" + userInfoObject.NeverReceiveSms.ToString() +
                          "', PicturePrivacySetting=" +
                          userInfoObject.PicturePrivacySetting.ToString() + " WHERE UserName=@Username");

            // If the user has no row yet, one is inserted. ISNULL turns an absent phone or mail
            // into '' because both parameters are always sent, as DBNull when null.
            sb.AppendLine("IF @@ROWCOUNT=0 ");
            sb.AppendLine(
                "INSERT INTO ActivitiesSMSPhoneNumbers (UserName, PhoneNumber,Email,Language,NeverReceiveSMS, PicturePrivacySetting)");
            sb.AppendLine("VALUES(@Username, ");
            sb.AppendLine("ISNULL(@PrivateMobilePhone, ''), ");
            sb.AppendLine("ISNULL(@PrivateMail, ''), ");
            // Language comes from the item's LanguageId and is written into the text as a literal
            // number.
            sb.AppendLine(userInfoObject.LanguageId.ToString() + ", '" + userInfoObject.NeverReceiveSms.ToString() +
                          "', " +
                          userInfoObject.PicturePrivacySetting.ToString() +
                          "); ");

            // All eight parameters are added whatever the text refers to, so the statement can use
            // any of them. Null values are sent as DBNull by AddParameter.
            var dbCmd = localSqlConnection.CreateCommand();
            dbCmd.CommandText = sb.ToString();
            AddParameter(dbCmd, "@Username", userInfoObject.Username);
            AddParameter(dbCmd, "@WorkPhoneNumber", userInfoObject.WorkPhoneNumber);
            AddParameter(dbCmd, "@PrivateMobilePhone", userInfoObject.PrivateMobilePhone);
            AddParameter(dbCmd, "@PhoneNumber", userInfoObject.PhoneNumber);
            AddParameter(dbCmd, "@PrivateMail", userInfoObject.PrivateMail);
            AddParameter(dbCmd, "@WorkMobilePhone", userInfoObject.WorkMobilePhone);
            AddParameter(dbCmd, "@WorkMail", userInfoObject.WorkMail);
            AddParameter(dbCmd, "@OtherInfo", userInfoObject.OtherInfo);
            dbCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// A parameter whose Value is null is treated by ADO.NET as not supplied, so null is mapped
        /// to DBNull.Value to send a real SQL NULL instead.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, string value)
        {
            command.Parameters.Add(new SqlParameter
            {
                ParameterName = name,
                Value = (object)value ?? DBNull.Value,
                SqlDbType = SqlDbType.NVarChar
            });
        }

        /// <summary>
        /// This is a partial update: each command field left null keeps its stored value.
        /// ValidateEmail turns an empty mail into null, so an empty mail means "no change".
        /// ValidatePhoneNumber returns "" for "", so an empty phone number clears the column.
        /// </summary>
        public static void UpdateUserInfo(
            DbConnection connection, Models.Userinfo.UpdateUserInfoCommand command, string username,
            bool exportToAdminSystem, bool userInfoLicense, UserInfoItem item = null)
        {
            // All validation runs before any SQL is built, so one invalid field aborts the whole
            // update with ELDANORException and nothing is written.
            var privateMail = ValidateEmail(command.PrivateMail, nameof(command.PrivateMail));
            var workMail = ValidateEmail(command.WorkMail, nameof(command.WorkMail));
            var workPhoneNumber = ValidatePhoneNumber(command.WorkPhoneNumber, nameof(command.WorkPhoneNumber));
            var phoneNumber = ValidatePhoneNumber(command.PhoneNumber, nameof(command.PhoneNumber));
            var privateMobilePhone =
                ValidatePhoneNumber(command.PrivateMobilePhone, nameof(command.PrivateMobilePhone));
            var workMobilePhone = ValidatePhoneNumber(command.WorkMobilePhone, nameof(command.WorkMobilePhone));
            var otherInfo = command.OtherInfo;

            var receiveSms = command.NeverReceiveSms;
            var picturePrivacy = command.PicturePrivacySetting;

            // Without the licence these four values are dropped. They then count as unchanged
            // rather than being cleared.
            if (!userInfoLicense)
            {
                workPhoneNumber = null;
                workMail = null;
                phoneNumber = null;
                privateMail = null;
            }

            var hasValue = privateMail != null
                           || workMail != null
                           || workPhoneNumber != null
                           || phoneNumber != null
                           || privateMobilePhone != null
                           || workMobilePhone != null
                           || otherInfo != null;

            // When nothing is to change, the method returns before any query runs, including the
            // GetUserInfo lookup further down.
            if (!hasValue && !receiveSms.HasValue && !picturePrivacy.HasValue)
            {
                return;
            }

            var sb = new StringBuilder();

            // Nullable settings boxed from an empty value become null, so the filter below drops
            // them along with null strings. Only columns that were actually supplied end up in the
            // SET list.
            var updateQuery = new UpdateSqlStatement("Students");
            var dataset = new Dictionary<string, object>
            {
                { "WorkPhoneNumber", workPhoneNumber },
                { "MobilePhone", privateMobilePhone },
                { "PrivateMobilePhone", privateMobilePhone },
                { "PhoneNumber", phoneNumber },
                { "PrivateMail", privateMail },
                { "WorkMobilePhone", workMobilePhone },
                { "WorkMail", workMail },
                { "OtherInfo", otherInfo },
                { "NeverReceiveSMS", receiveSms },
                { "PicturePrivacySetting", picturePrivacy },
            };
            foreach (var entry in dataset.Where(p => p.Value != null))
            {
                updateQuery.SetValues.Add(new KeyValuePair<string, object>(entry.Key, entry.Value));
            }

            // The update is limited to the row whose StudieNr equals username.
            updateQuery.Where = new WhereCondition().AddSegment(new WhereCondition.Condition("StudieNr",
                WhereCondition.ComparisonType.Equal, username));

            sb.AppendLine(updateQuery.GenerateQuery());


            // The SMS/notification row is touched only when one of its own four columns was
            // supplied. Other contact fields do not reach this table.
            if (privateMobilePhone != null || privateMail != null || receiveSms != null || picturePrivacy != null)
            {
                // A caller-supplied item avoids an extra query. Otherwise the current values are
                // read now, before the batch runs, so they reflect the state prior to this update.
                var existingUserInfo = item ?? GetUserInfo(connection, username);
                var appNotificationQuery = new UpdateSqlStatement("ActivitiesSMSPhoneNumbers");
                if (privateMobilePhone != null)
                {
                    appNotificationQuery.SetValues.Add(
                        new KeyValuePair<string, object>("PhoneNumber", privateMobilePhone));
                }

                if (privateMail != null)
                {
                    appNotificationQuery.SetValues.Add(new KeyValuePair<string, object>("Email", privateMail));
                }

                // Both settings are always written, falling back to the stored values when the
                // command omits them.
                appNotificationQuery.SetValues.Add(new KeyValuePair<string, object>("NeverReceiveSMS",
                    receiveSms ?? existingUserInfo.NeverReceiveSms));
                appNotificationQuery.SetValues.Add(new KeyValuePair<string, object>("PicturePrivacySetting",
                    picturePrivacy ?? existingUserInfo.PicturePrivacySetting));

                appNotificationQuery.Where = new WhereCondition().AddSegment(new WhereCondition.Condition("UserName",
                    WhereCondition.ComparisonType.Equal, username));

                sb.AppendLine(appNotificationQuery.GenerateQuery());

                // The insert only runs if the update matched no row. The new row uses supplied
                // values where present and stored values otherwise, with Language taken from the
                // existing user info.
                sb.AppendLine("IF @@ROWCOUNT=0 ");
                var appNotificationInsert = new InsertSqlStatement("ActivitiesSMSPhoneNumbers");
                appNotificationInsert.Columns.AddRange(new[]
                {
                    "UserName", "PhoneNumber", "Email", "Language", "NeverReceiveSMS", "PicturePrivacySetting"
                });
                appNotificationInsert.Rows.Add(new List<object>
                {
                    username,
                    privateMobilePhone ?? existingUserInfo.PrivateMobilePhone,
                    privateMail ?? existingUserInfo.PrivateMail,
                    existingUserInfo.LanguageId,
                    receiveSms ?? existingUserInfo.NeverReceiveSms,
                    picturePrivacy ?? existingUserInfo.PicturePrivacySetting
                });
                sb.AppendLine(appNotificationInsert.GenerateQuery());
            }

            // This block only runs when export is requested and at least one contact field was
            // supplied. The timestamp is DateTime.Now from the application server, not GETDATE()
            // as in SaveUserInfo.
            if (exportToAdminSystem & hasValue)
            {
                var adminNotificationQuery = new UpdateSqlStatement("ExportUserInfoToAdminSystems");

                adminNotificationQuery.SetValues.Add(new KeyValuePair<string, object>("DateTimeStamp",
                    DateTime.Now));

                var exportNotificationDataset = new Dictionary<string, string>
                {
                    { "WorkPhoneNumber", workPhoneNumber },
                    { "PrivateMobilePhone", privateMobilePhone },
                    { "PhoneNumber", phoneNumber },
                    { "PrivateMail", privateMail },
                    { "WorkMobilePhone", workMobilePhone },
                    { "WorkMail", workMail },
                    { "OtherInfo", otherInfo },
                };
                foreach (var entry in exportNotificationDataset.Where(p => p.Value != null))
                {
                    adminNotificationQuery.SetValues.Add(new KeyValuePair<string, object>(entry.Key, entry.Value));
                }

                adminNotificationQuery.Where = new WhereCondition().AddSegment(new WhereCondition.Condition("UserName",
                    WhereCondition.ComparisonType.Equal, username));

                sb.AppendLine(adminNotificationQuery.GenerateQuery());

                sb.AppendLine("IF @@ROWCOUNT=0 ");

                // Column names and values are appended together inside one loop, so each value
                // stays aligned with its column. For example, with only WorkMail supplied the row
                // is DateTimeStamp, Username, WorkMail.
                var adminNotificationInsert = new InsertSqlStatement("ExportUserInfoToAdminSystems");
                adminNotificationInsert.Columns.Add("DateTimeStamp");
                adminNotificationInsert.Columns.Add("Username");
                var params2 = new List<object>
                {
                    DateTime.Now,
                    username,
                };
                var exportNotificationDataset2 = new Dictionary<string, string>
                {
                    { "WorkPhoneNumber", workPhoneNumber },
                    { "PrivateMobilePhone", privateMobilePhone },
                    { "PhoneNumber", phoneNumber },
                    { "PrivateMail", privateMail },
                    { "WorkMobilePhone", workMobilePhone },
                    { "WorkMail", workMail },
                    { "OtherInfo", otherInfo },
                };
                foreach (var entry in exportNotificationDataset2.Where(p => p.Value != null))
                {
                    adminNotificationInsert.Columns.Add(entry.Key);
                    params2.Add(entry.Value);
                }

                adminNotificationInsert.Rows.Add(params2);

                sb.AppendLine(adminNotificationInsert.GenerateQuery());
            }


            // Every statement collected above is sent as one batch in a single command.
            var localSqlCommand = connection.CreateCommand();
            localSqlCommand.CommandText = sb.ToString();
            localSqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        ///  Hjelpemethod for å formatere og kvalitets sikre nummere
        /// </summary>
        /// <param name="phonenumber"></param>
        /// <param name="propName"></param>
        /// <returns></returns>
        /// <exception cref="ELDANORException"></exception>
        private static string ValidatePhoneNumber(string phonenumber, string propName)
        {
            // The original input is kept so the error message shows the number exactly as given.
            var originalphone = phonenumber;
            // Null is returned as null and "" as "", so callers can tell "not supplied" from
            // "clear".
            if (string.IsNullOrEmpty(phonenumber))
            {
                return phonenumber;
            }

            // A leading international "00" becomes "+". For example, "0047 123 45 678" turns into
            // "+47 123 45 678". The length check leaves a bare "00" unchanged.
            if (phonenumber.StartsWith("00") && phonenumber.Length > 2)
            {
                phonenumber = "+" + phonenumber.Substring(2);
            }

            // Only spaces are stripped for the check, and long.TryParse accepts a leading sign.
            // "+4712345678" passes, while dashes, parentheses or more than 19 digits fail. The
            // returned value keeps its spaces.
            if (!long.TryParse(phonenumber.Replace(" ", ""), out var _))
            {
                throw new ELDANORException(propName + ": Invalid number " + originalphone,
                    ELDANORExceptionCode.InvalidInput);
            }

            return phonenumber;
        }

        /// <summary>
        /// An empty input becomes null rather than "". For UpdateUserInfo this turns an empty mail
        /// into "leave unchanged".
        /// </summary>
        private static string ValidateEmail(string email, string propName)
        {
            if (string.IsNullOrEmpty(email))
            {
                return null;
            }

            if (!Helper.IsEmail(email))
            {
                throw new ELDANORException(propName + ": Invalid email " + email,
                    ELDANORExceptionCode.InvalidInput);
            }

            return email;
        }

        public static List<UserinfoCourse> GetUserCourses(DbConnection localSqlConnection, string username)
        {
            // The value is processed in place and then passed only through the @username
            // parameter.
            SqlHandler.InjectProtect(ref username);

            var localSqlCommand = localSqlConnection.CreateCommand();
            // The empty literals around @username concatenate to the parameter value alone. Only
            // distinct courses whose end date is today or later are returned, newest start first.
            // IsNull makes the three text columns come back as '' rather than NULL.
            localSqlCommand.CommandText = " \r\n" +
                                          "SELECT distinct \r\n    aktivitet, \r\n    IsNull(activitydescription, '') As " +
                                          "activitydescription, \r\n    IsNull(kort_betegnelse, '') As kort_betegnelse, " +
                                          " \r\n    IsNull(SkoleFag_betegnelse, '') As skolefag_betegnelse" +
                                          ", \r\n    Convert(date, startdato, 105) as startdato, \r\n    Convert" +
                                          "(date, slutdato, 105) as slutdato\r\nFROM Students \r\nWHERE " +
                                          "STUDIENR='" +
                                          "' + @username + '" +
                                          "'\r\nAND convert(datetime, slutdato,105)>=convert(date, getdate(),105) " +
                                          "\r\nAND AKTIVITET is not NULL\r\nORDER BY startdato desc, aktivitet" +
                                          "\r\n";
            localSqlCommand.Parameters.Add(new SqlParameter
            {
                ParameterName = "@username",
                Value = username,
                SqlDbType = SqlDbType.NVarChar
            });
            var courses = new List<UserinfoCourse>();
            // Each row becomes one UserinfoCourse, added to the list in query order.
            foreach (DataRow dr in SqlHandler.FillDataSet(localSqlCommand).Tables[0].Rows)
            {
                var course = new UserinfoCourse();
                if (dr["aktivitet"] != null)
                {
                    course.Activity = dr["aktivitet"].ToString();
                    // The description starts from activitydescription unless it repeats the
                    // activity code.
                    if (dr["activitydescription"] != null && course.Activity !=
                        dr["activitydescription"].ToString())
                    {
                        course.Description = dr["activitydescription"].ToString();
                    }

                    // kort_betegnelse is appended after a space, or used alone, unless it repeats
                    // the activity or the current description. For example, "MAT1", "Mathematics",
                    // "Math" gives "Mathematics Math".
                    if (dr["kort_betegnelse"] != null && course.Activity != dr["kort_betegnelse"].ToString() &&
                        course.Description != dr["kort_betegnelse"].ToString())
                    {
                        if (course.Description != null && course.Description != "")
                        {
                            course.Description += " " + dr["kort_betegnelse"].ToString();
                        }
                        else
                        {
                            course.Description = dr["kort_betegnelse"].ToString();
                        }
                    }

                    // A non-empty, distinct skolefag_betegnelse replaces the whole description
                    // instead of being appended.
                    if (dr["skolefag_betegnelse"] != null &&
                        dr["skolefag_betegnelse"].ToString() != "" &&
                        course.Activity != dr["skolefag_betegnelse"].ToString() &&
                        course.Description != dr["skolefag_betegnelse"].ToString())
                    {
                        course.Description = dr["skolefag_betegnelse"].ToString();
                    }

                    // These casts assume the converted date columns hold values. The WHERE clause
                    // already excludes rows without an end date.
                    course.EndDate = (DateTime?)dr["slutdato"];
                    course.StartDate = (DateTime?)dr["startdato"];

                    courses.Add(course);
                }
            }

            return courses;
        }

        public static UserInfoSettings GetUserInfoSettings(DbConnection localSqlConnection,
            int websiteId, string username)
        {
            // The command text comes from the embedded Userinfo.GetUserInfoSettings.sql resource,
            // filtered by website and user.
            var sqlString = Helper.LoadResourceAsString("Userinfo.GetUserInfoSettings.sql");
            var localSqlCommand = localSqlConnection.CreateCommand();
            localSqlCommand.CommandText = sqlString;
            localSqlCommand.Parameters.Add(new SqlParameter
            {
                ParameterName = "@websiteId",
                Value = websiteId,
                SqlDbType = SqlDbType.Int
            });
            localSqlCommand.Parameters.Add(new SqlParameter
            {
                ParameterName = "@Username",
                Value = username,
                SqlDbType = SqlDbType.NVarChar
            });

            var settingsDr = localSqlCommand.ExecuteReader();
            // No row means no configuration exists. The reader is closed before throwing so the
            // connection is not left with an open reader.
            if (!settingsDr.HasRows)
            {
                settingsDr.Close();
                throw new ELDANORException(ELDANORExceptionCode.BaseConfigHasNoIntegratedRecord);
            }

            // Only the first row is read, and any further rows are ignored.
            settingsDr.Read();

            // fyll inn
            var userInfoSettings = new UserInfoSettings();
            // Direct casts assume each column is non-null and of the matching SQL type.
            userInfoSettings.SmsAllowInternationalNumber = (bool)settingsDr["SMSAllowInternationalNumber"];
            userInfoSettings.SmsMinInternationalNumberLength = (int)settingsDr["SmsMinInternationalNumberLength"];
            userInfoSettings.SmsMaxInternationalNumberLength = (int)settingsDr["SmsMaxInternationalNumberLength"];
            userInfoSettings.SmsMinNationalNumberLength = (int)settingsDr["SmsMinNationalNumberLength"];
            userInfoSettings.SmsMaxNationalNumberLength = (int)settingsDr["SmsMaxNationalNumberLength"];
            userInfoSettings.SelfieEnabled = (bool)settingsDr["UserinfoAppSelfieEnabled"];
            // The reader is closed before returning so the caller can issue further commands on
            // the same connection.
            settingsDr.Close();

            return userInfoSettings;
        }


        /// <summary>
        /// Returns the first non-empty PrivateMail found for the user in Students. It throws
        /// ELDANORException with BaseConfigHasNoIntegratedRecord when there is none.
        /// </summary>
        public static string GetPrivateMail(DbConnection localSqlConnection, string username)
        {
            var localSqlCommand = localSqlConnection.CreateCommand();
            // TOP 1 has no ORDER BY, so when several rows match, the one returned is whichever the
            // server yields first.
            localSqlCommand.CommandText = "\r\nSelect Top 1 PrivateMail\r\nFROM Students\r\nWhere\r\n(PrivateMail " +
                                          "Is Not Null)\r\nAnd (PrivateMail <> '')\r\nAnd StudieNr = @username\r\n";
            AddParameter(localSqlCommand, "@username", username);
            var emailDr = localSqlCommand.ExecuteReader();
            if (!emailDr.HasRows)
            {
                emailDr.Close();
                throw new ELDANORException(ELDANORExceptionCode.BaseConfigHasNoIntegratedRecord);
            }

            emailDr.Read();

            var email = emailDr["PrivateMail"].ToString();
            emailDr.Close();

            return email;
        }
    }
}
