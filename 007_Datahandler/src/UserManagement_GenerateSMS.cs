/*
 * Builds personalised text messages for a set of users by filling placeholders in a template with
 * values from SQL Server, LDAP directory lookups and generated passwords. GenerateSMS first reads
 * the sender's names and phone, then runs one main query over Students filtered by activity and/or
 * user names, and retries without the start-date filter when an activity query returns nothing. It
 * scans the template once to decide which costly sources are needed: directory entries, password
 * generation and extra database columns. It then walks the result rows, replaces placeholders per
 * user and adds SMS objects to the returned list, or one per guardian when Options.SendToGuardian
 * is set. One SqlConnection, one DataSet table and one reused DirectoryEntry are shared across
 * these steps within a call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Microsoft.Data.SqlClient;
using System.Data;

using System.Drawing.Imaging;
using System.ComponentModel;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.IO;
using System.DirectoryServices;
using System.Diagnostics;
using System.Resources;
using System.Linq;

using System.Threading.Tasks;



using ELDANOR.Common;
using Utilities;

using System.Security.Cryptography;


using System.Net.Http.Headers;

using System.Net.NetworkInformation;

using System.Net.Mail;

using SpecialCharConversion = ELDANOR.Data.Utilities.SpecialCharConversion;

using System.IO.Pipes;



namespace UserManagement
{
    public partial class UserManagement
    {
        /// <summary>
        /// Either UserNames or Aktivitet must select someone, or an empty list is returned without
        /// touching the database. Options.AddOnSQL is appended verbatim after the WHERE clause, so
        /// it must be empty or start with a conjunction such as And. Options.MaxLength must not be
        /// negative, because it is passed to Substring as a length.
        /// </summary>
        public async Task<List<SMS>> GenerateSMS(string SenderUsername, string SMSText, string[] UserNames, string Aktivitet, GenerateSMSOptions Options)
        {
            SearchResult User = null;
            string SQLString = null;

            DataSet TempDataset = new DataSet();

            AD AD_WEB = new AD();

            // Text placed into unresolved database-field placeholders: it is the two characters ""
            // rather than an empty string.
            string ReplaceWithEmptyString = "\"\"";

            // Time of day cut to whole seconds and taken once, so every message in the call shows
            // the same <Time>; for example 14:05:09.734 becomes 14:05:09.
            var trimmedTimeNow = new TimeSpan(DateTime.Now.TimeOfDay.Hours, DateTime.Now.TimeOfDay.Minutes, DateTime.Now.TimeOfDay.Seconds);

            // Set when the template refers to any column of the main query by its column name,
            // which triggers the extra per-user query further down.
            bool DBFieldsInStr = false;

            string SenderFirstName = "";
            string SenderLastName = "";
            string SenderFullName = "";
            string SenderMobilePhone = "";

            string SenderActivity = null;
            string ActivityStartDate = null;
            string ActivityEndDate = null;
            string ActivityDescription = null;
            string ActivityShortDescription = null;

            string StartDate = null;
            string EndDate = null;

            string UserName = null;
            string UniLogin = null;
            string FullName = null;
            string PhoneNumber = null;
            string FirstName = null;
            string LastName = null;
            string DepartmentName = null;
            string Location = null;
            string IDFromAdministrativeSystem = null;
            string BirthDay = null;
            string SSN = null;

            // These flags record which placeholders need directory data, a password or row
            // columns, so that the expensive work is done only when the template asks for it.
            bool UPNInStr = false;
            bool PasswordInStr = false;
            bool EmailInStr = false;
            bool OfficeInStr = false;
            bool DescriptionInStr = false;
            bool AfdelingInStr = false;
            bool LokationInStr = false;
            bool NetBiosNameInStr = false;
            bool DomainInStr = false;

            // Remembers the domain the current DirectoryEntry was built for; this starting value
            // does not match the first row's domain, so that row always builds an entry.
            string UserOldDomain = "DummyStartStr";

            string NetBiosName = "";

            // Shared across rows: a row whose domain equals the previous one, or whose domain is
            // blank, reuses the entry built earlier.
            DirectoryEntry Entry = null;

            // StudieNr of the last processed row; consecutive rows with the same StudieNr are
            // handled once.
            string RowUserName = null;

            List<SMS> SMSArr = new List<SMS>();

            // SMSCode is the template shared by all recipients; SMSCodeDummy is first a scratch
            // copy for scanning placeholders and later holds each user's finished text.
            string SMSCode = SMSText;
            string SMSCodeDummy;

            string MobilePhone;
            string Guardian1MobilePhone;
            string Guardian2MobilePhone;

            string UPN;

            // A null list with no activity would leave the query without any user or activity
            // filter, so nothing is returned.
            if ((UserNames == null) & String.IsNullOrWhiteSpace(Aktivitet))
            {
                return SMSArr;
            }

            // An empty array is treated the same way as null when no activity is given.
            if ((UserNames != null) && (UserNames.Length == 0) && String.IsNullOrWhiteSpace(Aktivitet))
            {
                return SMSArr;
            }

            // The connection is disposed when the block ends, after all queries and the row loop
            // have finished.
            using (SqlConnection LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync())
            {
                // Sender fields stay empty strings when no sender is given, so the sender
                // placeholders are then removed from the text.
                if (!String.IsNullOrWhiteSpace(SenderUsername))
                {
                    // MobilePhones takes the highest non-empty MobilePhone across all Students
                    // rows of this StudieNr, because one user can have several rows, for example
                    // one per activity.
                    SQLString = @"
Select Top 1 StudieNr, Fornavne, IsNull(Efternavn, '') as Efternavn
, MobilePhones.MaxMobilePhone As RealMobilePhone

From Students
Join ConfigurationTable On (Students.PrimaryTemplateNumber = ConfigurationTable.Number)

Left Join (
	Select StudieNr As UserName, Max(MobilePhone) As MaxMobilePhone
	From Students
	Where
	MobilePhone Is Not Null
	And MobilePhone <> ''
	Group By StudieNr
) As MobilePhones On MobilePhones.UserName = Students.StudieNr

Where
(StudieNr = '" + SenderUsername.Replace("'", "''") + @"') 
Order by MobilePhone Desc
";

                    SqlCommand LocalSQLCommand = new SqlCommand(SQLString, LocalSQLDBConnection);
                    SqlDataAdapter sqlDASender = new SqlDataAdapter(LocalSQLCommand);

                    LocalSQLCommand.CommandTimeout = CommandTimeOut;

                    // Fills a table in TempDataset that later reads take as Tables[0].
                    sqlDASender.Fill(TempDataset);

                    if (TempDataset.Tables[0].Rows.Count > 0)
                    {
                        var Row = TempDataset.Tables[0].Rows[0];

                        SenderFirstName = Row["Fornavne"].ToString();
                        SenderLastName = Row["Efternavn"].ToString();
                        SenderMobilePhone = Row["RealMobilePhone"].ToString();

                        // Trim removes the space when one of the names is empty; first name "Anna"
                        // with an empty last name gives "Anna".
                        SenderFullName = (SenderFirstName + " " + SenderLastName).Trim(' ');
                    }

                    // Clear removes the rows but keeps the table, so the main query below fills
                    // the same Tables[0] instead of adding a second table.
                    TempDataset.Clear();
                }
                // Sender Username

                SQLString = @"

Select ConfigurationTable.*
, Students.*
, PasswordSettings.*

, Emails.Email As RealEmail
, MobilePhones.MaxMobilePhone As RealMobilePhone

" + (Options.SendToGuardian == false ? "" : @"

, Guardian1MobilePhones.MaxGuardian1MobilePhoneNumber As RealGuardian1MobilePhoneNumber
, Guardian2MobilePhones.MaxGuardian2MobilePhoneNumber As RealGuardian2MobilePhoneNumber

, Guardian1Mails.MaxGuardian1Mail As RealGuardian1Mail
, Guardian2Mails.MaxGuardian2Mail As RealGuardian2Mail
") + @"

From Students
JOIN ConfigurationTable ON Students.TemplateNumber = ConfigurationTable.Number
Left Join PasswordSettings On PasswordSettings.ID = ConfigurationTable.PasswordSettings_ID
Left Join ActivitiesSMSPhoneNumbers ON Students.StudieNr = ActivitiesSMSPhoneNumbers.UserName

Left Join (
	Select StudieNr As UserName, Max(MobilePhone) As MaxMobilePhone
	From Students
	Where
	MobilePhone Is Not Null
	And MobilePhone <> ''
	Group By StudieNr
) As MobilePhones On MobilePhones.UserName = Students.StudieNr

Left Join (
	Select StudieNr As UserName
	, Max(IsNull((Case 
	WHEN IsNull(ActivitiesSMSPhoneNumbers.Email, '') <> '' THEN ActivitiesSMSPhoneNumbers.Email
	When UserTypes_ID = 0 Then Students.WorkMail -- Employees
	When UserTypes_ID In (1, 2, 3) Then Students.PrivateMail -- Students, Multiple Users, Guest Users
	Else Null -- All others
	End), '')) As Email

	From Students
	Left Join ActivitiesSMSPhoneNumbers ON Students.StudieNr = ActivitiesSMSPhoneNumbers.UserName 

	Where
	IsNull((Case 
	WHEN IsNull(ActivitiesSMSPhoneNumbers.Email, '') <> '' THEN ActivitiesSMSPhoneNumbers.Email
	When UserTypes_ID = 0 Then Students.WorkMail -- Employees
	When UserTypes_ID In (1, 2, 3) Then Students.PrivateMail -- Students, Multiple Users, Guest Users
	Else Null -- All others
	End), '') <> ''
	Group By StudieNr
) As Emails On Emails.UserName = Students.StudieNr

" + (Options.SendToGuardian == false ? "" : @"

Left Join (
	Select StudieNr As UserName, Max(Guardian1MobilePhoneNumber) As MaxGuardian1MobilePhoneNumber
	From Students
	Where
	Guardian1MobilePhoneNumber Is Not Null
	And Guardian1MobilePhoneNumber <> ''
	Group By StudieNr
) As Guardian1MobilePhones On Guardian1MobilePhones.UserName = Students.StudieNr

Left Join (
	Select StudieNr As UserName, Max(Guardian2MobilePhoneNumber) As MaxGuardian2MobilePhoneNumber
	From Students
	Where
	Guardian2MobilePhoneNumber Is Not Null
	And Guardian2MobilePhoneNumber <> ''
	Group By StudieNr
) As Guardian2MobilePhones On Guardian2MobilePhones.UserName = Students.StudieNr

Left Join (
	Select StudieNr As UserName, Max(Guardian1Mail) As MaxGuardian1Mail
	From Students
	Where
	Guardian1Mail Is Not Null
	And Guardian1Mail <> ''
	Group By StudieNr
) As Guardian1Mails On Guardian1Mails.UserName = Students.StudieNr

Left Join (
	Select StudieNr As UserName, Max(Guardian2Mail) As MaxGuardian2Mail
	From Students
	Where
	Guardian2Mail Is Not Null
	And Guardian2Mail <> ''
	Group By StudieNr
) As Guardian2Mails On Guardian2Mails.UserName = Students.StudieNr
") + @"

Where
(1 = 1)
" + Options.AddOnSQL + @"
";

                // Activity filters, all with SQL Server date style 105 (dd-mm-yyyy) because the
                // date columns are compared as text in that format.
                if (!String.IsNullOrWhiteSpace(Aktivitet))
                {
                    // Unless future users are wanted, students whose own start date lies after
                    // today are excluded.
                    if (Options.FutureUsers == false)
                    {
                        SQLString += @"And (Convert(Date, StartDato, 105) <= Convert(Date, GetDate()))";
                    }

                    // A student is kept when their end date equals the activity's end date or is
                    // today or later, and is not earlier than today minus
                    // ActivitiesKeepAliveAfterEnd days. For example, with a keep-alive of 7 a
                    // student whose end date equals the activity's and lies 5 days ago is kept,
                    // while one 10 days ago is dropped.
                    SQLString += @"
And ((IsNull(SlutDato, '') = IsNull(Aktiviteter_SlutDato, '')) OR (Convert(Date, IsNull(SlutDato, Format(GetDate(), 'dd-MM-yyyy')), 105) >= Convert(Date, GetDate())))
And ((SlutDato Is Null) Or (Convert(Date, SlutDato, 105) >= DateAdd(Day, -IsNull((Select ActivitiesKeepAliveAfterEnd From ActivitySettings Where (ConfigurationTable.ActivitySettings_ID = ActivitySettings.ID)), 0), Convert(Date, GetDate()))))
And (Students.Aktivitet = '" + Aktivitet.Replace("'", "''") + @"') 
";
                }

                // Null names are removed first, and single quotes are doubled so each name stays
                // inside its SQL string literal.
                if ((UserNames != null) && (UserNames.Length > 0))
                {
                    UserNames = UserNames.Where(x => x != null).ToArray();

                    SQLString += @"
And (Students.StudieNr In (
" + String.Join(", ", UserNames.Select(x => ("'" + x.Replace("'", "''") + "' "))) + @"))
";
                }

                // Sorting by FullName keeps the rows of one user next to each other when they
                // share a FullName, which the consecutive-duplicate check in the loop relies on.
                SQLString += @"Order By FullName";
                SqlCommand cmd = new SqlCommand(SQLString, LocalSQLDBConnection);

                SqlDataAdapter sqlDA = new SqlDataAdapter(cmd);

                cmd.CommandTimeout = CommandTimeOut;

                sqlDA.Fill(TempDataset);

                // When an activity yields nobody who has already started, the query is repeated
                // without the start-date filter, so an activity whose students all start later
                // still gets messages.
                if (!String.IsNullOrWhiteSpace(Aktivitet) && Options.FutureUsers == false && TempDataset.Tables[0].Rows.Count == 0)
                {
                    TempDataset.Clear();

                    // The search text must match the filter added above character for character,
                    // or Replace finds nothing and the retry repeats the same query.
                    SQLString = SQLString.Replace("And (Convert(Date, StartDato, 105) <= Convert(Date, GetDate()))", "");

                    cmd = new SqlCommand(SQLString, LocalSQLDBConnection);

                    sqlDA = new SqlDataAdapter(cmd);

                    cmd.CommandTimeout = CommandTimeOut;

                    sqlDA.Fill(TempDataset);
                }

                // No matching rows means no messages; the using block still disposes the
                // connection on this return.
                if (TempDataset.Tables[0].Rows.Count == 0)
                {
                    return SMSArr;
                }

                // Without an activity the activity placeholders cannot be filled, so they are
                // removed from the shared template before anything else.
                if (String.IsNullOrWhiteSpace(Aktivitet))
                {
                    SMSCode = SMSCode.Replace("<Activity>", "");
                    SMSCode = SMSCode.Replace("<Activity description>", "");
                    SMSCode = SMSCode.Replace("<Activity short description>", "");
                    SMSCode = SMSCode.Replace("<Activity StartDate>", "");
                    SMSCode = SMSCode.Replace("<Activity EndDate>", "");
                }

                // The scratch copy is consumed while scanning: each built-in placeholder found is
                // removed from it, so a database column of the same name is not also picked up as
                // a field below.
                SMSCodeDummy = SMSCode;

                // <Username> is always filled later, so it needs no flag; removing it just keeps a
                // StudieNr-like column from matching.
                if (SMSCodeDummy.Contains("<Username>")) { SMSCodeDummy = SMSCodeDummy.Replace("<Username>", ""); }

                if (SMSCodeDummy.Contains("<Password>")) { PasswordInStr = true; SMSCodeDummy = SMSCodeDummy.Replace("<Password>", ""); }
                if (SMSCodeDummy.Contains("<UPN>")) { UPNInStr = true; SMSCodeDummy = SMSCodeDummy.Replace("<UPN>", ""); }
                if (SMSCodeDummy.Contains("<Email>")) { EmailInStr = true; SMSCodeDummy = SMSCodeDummy.Replace("<Email>", ""); }
                if (SMSCodeDummy.Contains("<Office>")) { OfficeInStr = true; SMSCodeDummy = SMSCodeDummy.Replace("<Office>", ""); }
                if (SMSCodeDummy.Contains("<Description>")) { DescriptionInStr = true; SMSCodeDummy = SMSCodeDummy.Replace("<Description>", ""); }
                if (SMSCodeDummy.Contains("<Department>")) { AfdelingInStr = true; SMSCodeDummy = SMSCodeDummy.Replace("<Department>", ""); }
                if (SMSCodeDummy.Contains("<Location>")) { LokationInStr = true; SMSCodeDummy = SMSCodeDummy.Replace("<Location>", ""); }
                if (SMSCodeDummy.Contains("<NetBiosName>")) { NetBiosNameInStr = true; SMSCodeDummy = SMSCodeDummy.Replace("<NetBiosName>", ""); }
                if (SMSCodeDummy.Contains("<Domain>")) { DomainInStr = true; SMSCodeDummy = SMSCodeDummy.Replace("<Domain>", ""); }

                List<string> DBFields = new List<string>();
                // Every remaining <ColumnName> in the template that names a column of the main
                // result becomes a database field, for example <Kort_Betegnelse> if that column
                // exists. The match is case-sensitive, because Contains compares ordinally.
                foreach (DataColumn DBColumn in TempDataset.Tables[0].Columns)
                {
                    // MobilePhone is skipped in any letter case, so <MobilePhone> is always filled
                    // from the computed RealMobilePhone and never from a raw row value.
                    if (DBColumn.ColumnName.ToLower() == "mobilephone") { continue; }

                    if (SMSCodeDummy.Contains("<" + DBColumn.ColumnName + ">"))
                    {
                        DBFields.Add(DBColumn.ColumnName);

                        SMSCodeDummy = SMSCodeDummy.Replace("<" + DBColumn.ColumnName + ">", "");

                        DBFieldsInStr = true;
                    }
                }

                List<DataRow> DBFieldDataset = new List<DataRow>();
                if (DBFieldsInStr)
                {
                    // Second query: one row per user with the minimum of each requested column,
                    // grouped by StudieNr and limited to the users and activity of the main
                    // result. Column names are inserted as they came from the result schema.
                    SQLString = @"
Select StudieNr As UserName
" + String.Join("", DBFields.Select(x => ", Min(" + x + ") As " + x + @"
").ToArray()) + @"
From Students
Left Join ConfigurationTable ON Students.TemplateNumber = ConfigurationTable.Number
Left Join PasswordSettings On PasswordSettings.ID = ConfigurationTable.PasswordSettings_ID
Where
(Students.StudieNr In (" + string.Join(", ", TempDataset.Tables[0].AsEnumerable().Select(x => x["StudieNr"].ToString()).Distinct().ToList().Select(x => "'" + x.Replace("'", "''") + "'")) + @"))
" + (String.IsNullOrWhiteSpace(Aktivitet) ? "" : "And (Students.Aktivitet = '" + Aktivitet.Replace("'", "''") + "') ") + @"
Group By Students.StudieNr
Order By Students.StudieNr
";

                    using (SqlCommand cmdDBField = new SqlCommand(SQLString, LocalSQLDBConnection))
                    {
                        DataSet DBFieldDatasetFull = new DataSet();

                        new SqlDataAdapter(cmdDBField).Fill(DBFieldDatasetFull);

                        // Rows are kept as a list so each user's row can be found with Find in the
                        // loop.
                        DBFieldDataset = DBFieldDatasetFull.Tables[0].AsEnumerable().ToList();
                    }
                }

                // Domain accounts are loaded once and stored in the DomainAccounts member, and
                // only when a placeholder needs the directory. <Domain> is not in this test
                // because it comes straight from the row.
                if (((DomainAccounts == null) && (EmailInStr || OfficeInStr || DescriptionInStr || UPNInStr || NetBiosNameInStr)))
                {
                    DomainAccounts = await GetDomainAccounts();
                }

                RowUserName = "";
                foreach (DataRow Row in TempDataset.Tables[0].Rows)
                {
                    // All per-user values are reset so nothing leaks from the previous user into
                    // this one.
                    User = null;

                    UserName = "";
                    FullName = "";
                    PhoneNumber = "";
                    SenderActivity = "";
                    MobilePhone = "";
                    Guardian1MobilePhone = "";
                    Guardian2MobilePhone = "";
                    FirstName = "";
                    StartDate = "";
                    EndDate = "";
                    LastName = "";
                    UPN = "";
                    IDFromAdministrativeSystem = "";
                    BirthDay = "";
                    SSN = "";
                    UniLogin = "";
                    DepartmentName = "";
                    Location = "";

                    UserName = Row["StudieNr"].ToString();

                    // Repeated rows of the same user, for example from several
                    // ActivitiesSMSPhoneNumbers entries, produce no second message; only directly
                    // consecutive repeats are caught.
                    if (RowUserName != UserName)
                    {
                        // Each user starts from the shared template, which already has the
                        // activity placeholders removed when no activity was given.
                        SMSCodeDummy = SMSCode;

                        // A DBNull or whitespace column leaves the value as an empty string, so
                        // its placeholder is removed rather than filled with blanks.
                        if ((Row["PhoneNumber"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["PhoneNumber"].ToString()))) { PhoneNumber = Row["PhoneNumber"].ToString(); }

                        if ((Row["RealMobilePhone"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["RealMobilePhone"].ToString()))) { MobilePhone = Row["RealMobilePhone"].ToString(); }
                        // The guardian columns exist only when the query was built with
                        // SendToGuardian; reading them otherwise would throw.
                        if (Options.SendToGuardian)
                        {
                            if ((Row["RealGuardian1MobilePhoneNumber"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["RealGuardian1MobilePhoneNumber"].ToString()))) { Guardian1MobilePhone = Row["RealGuardian1MobilePhoneNumber"].ToString(); }
                            if ((Row["RealGuardian2MobilePhoneNumber"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["RealGuardian2MobilePhoneNumber"].ToString()))) { Guardian2MobilePhone = Row["RealGuardian2MobilePhoneNumber"].ToString(); }
                        }

                        if ((Row["StartDato"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["StartDato"].ToString()))) { StartDate = Row["StartDato"].ToString(); }
                        if ((Row["SlutDato"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["SlutDato"].ToString()))) { EndDate = Row["SlutDato"].ToString(); }

                        if ((Row["EfterNavn"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["EfterNavn"].ToString()))) { LastName = Row["EfterNavn"].ToString(); }
                        if ((Row["IDFromAdministrativeSystem"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["IDFromAdministrativeSystem"].ToString()))) { IDFromAdministrativeSystem = Row["IDFromAdministrativeSystem"].ToString(); }
                        if ((Row["Fullname"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["Fullname"].ToString()))) { FullName = Row["Fullname"].ToString(); }
                        if ((Row["ForNavne"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["ForNavne"].ToString()))) { FirstName = Row["ForNavne"].ToString(); }

                        if ((Row["BirthDay"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["BirthDay"].ToString()))) { BirthDay = Row["BirthDay"].ToString(); }
                        if ((Row["CPR"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["CPR"].ToString()))) { SSN = Row["CPR"].ToString(); }
                        if ((Row["UniLogin"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["UniLogin"].ToString()))) { UniLogin = Row["UniLogin"].ToString(); }

                        SMSCodeDummy = SMSCodeDummy.Replace("<Username>", UserName);

                        SMSCodeDummy = SMSCodeDummy.Replace("<Phone>", PhoneNumber);
                        SMSCodeDummy = SMSCodeDummy.Replace("<MobilePhone>", MobilePhone);

                        SMSCodeDummy = SMSCodeDummy.Replace("<StartDate>", StartDate);
                        SMSCodeDummy = SMSCodeDummy.Replace("<EndDate>", EndDate);

                        SMSCodeDummy = SMSCodeDummy.Replace("<IDFromAdministrativeSystem>", IDFromAdministrativeSystem);

                        // ToShortDateString uses the current culture, so the date format depends
                        // on the server's settings.
                        SMSCodeDummy = SMSCodeDummy.Replace("<Date>", DateTime.Now.Date.ToShortDateString());
                        SMSCodeDummy = SMSCodeDummy.Replace("<Time>", trimmedTimeNow.ToString());

                        SMSCodeDummy = SMSCodeDummy.Replace("<Name>", FullName);
                        SMSCodeDummy = SMSCodeDummy.Replace("<Firstname>", FirstName);
                        SMSCodeDummy = SMSCodeDummy.Replace("<Lastname>", LastName);

                        SMSCodeDummy = SMSCodeDummy.Replace("<BirthDay>", BirthDay);
                        SMSCodeDummy = SMSCodeDummy.Replace("<SSN>", SSN);

                        SMSCodeDummy = SMSCodeDummy.Replace("<UniLogin>", UniLogin);

                        if (!String.IsNullOrWhiteSpace(Aktivitet))
                        {
                            if ((Row["Aktivitet"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["Aktivitet"].ToString()))) { SenderActivity = Row["Aktivitet"].ToString(); }

                            if ((Row["ActivityDescription"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["ActivityDescription"].ToString()))) { ActivityDescription = Row["ActivityDescription"].ToString(); }
                            if ((Row["Kort_Betegnelse"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["Kort_Betegnelse"].ToString()))) { ActivityShortDescription = Row["Kort_Betegnelse"].ToString(); }
                            if ((Row["Aktiviteter_StartDato"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["Aktiviteter_StartDato"].ToString()))) { ActivityStartDate = Row["Aktiviteter_StartDato"].ToString(); }
                            if ((Row["Aktiviteter_SlutDato"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["Aktiviteter_SlutDato"].ToString()))) { ActivityEndDate = Row["Aktiviteter_SlutDato"].ToString(); }

                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity>", SenderActivity);
                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity description>", ActivityDescription);
                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity short description>", ActivityShortDescription);
                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity StartDate>", ActivityStartDate);
                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity EndDate>", ActivityEndDate);
                        }
                        else
                        {
                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity>", "");
                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity description>", "");
                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity short description>", "");
                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity StartDate>", "");
                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity EndDate>", "");
                        }

                        // A null SenderUsername makes Replace remove the placeholder.
                        SMSCodeDummy = SMSCodeDummy.Replace("<Sender Username>", SenderUsername);
                        SMSCodeDummy = SMSCodeDummy.Replace("<Sender First name>", SenderFirstName);
                        SMSCodeDummy = SMSCodeDummy.Replace("<Sender Last name>", SenderLastName);
                        SMSCodeDummy = SMSCodeDummy.Replace("<Sender Name>", SenderFullName);
                        SMSCodeDummy = SMSCodeDummy.Replace("<Sender MobilePhone>", SenderMobilePhone);

                        // A password is produced for this one user at the moment the message is
                        // built, and the Value of the first returned entry is used.
                        if (PasswordInStr) { SMSCodeDummy = SMSCodeDummy.Replace("<Password>", (await GeneratePassword(new List<string> { UserName }, false, null)).First().Value); }

                        if (AfdelingInStr)
                        {
                            if ((Row["AfdelingsNavn"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["AfdelingsNavn"].ToString()))) { DepartmentName = Row["AfdelingsNavn"].ToString(); }

                            SMSCodeDummy = SMSCodeDummy.Replace("<Department>", DepartmentName);
                        }

                        if (LokationInStr)
                        {
                            if ((Row["Lokation"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["Lokation"].ToString()))) { Location = Row["Lokation"].ToString(); }

                            SMSCodeDummy = SMSCodeDummy.Replace("<Location>", Location);
                        }

                        // A new DirectoryEntry is built only when the row's domain differs from
                        // the last one. First throws when DomainAccounts has no account for that
                        // domain, which is compared without regard to case.
                        if (((EmailInStr | OfficeInStr | DescriptionInStr | UPNInStr | NetBiosNameInStr) && (Row["FQDNAddUser"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["FQDNAddUser"].ToString())) && (UserOldDomain != Row["FQDNAddUser"].ToString())))
                        {
                            var Domain = DomainAccounts.First(x => x.Domain.Equals(Row["FQDNAddUser"].ToString(), StringComparison.OrdinalIgnoreCase));

                            Entry = new DirectoryEntry("LDAP://" + Domain.Domain, Domain.Domain + "\\" + Domain.Username, Domain.Password);

                            UserOldDomain = Row["FQDNAddUser"].ToString();
                        }

                        // A DBNull domain gives an empty string here, because ToString on DBNull
                        // returns an empty string.
                        if (DomainInStr)
                        {
                            SMSCodeDummy = SMSCodeDummy.Replace("<Domain>", Row["FQDNAddUser"].ToString());
                        }

                        // GetUserInfoNew is called only when a placeholder needs the user's own
                        // attributes; with no entry built yet User stays null and those
                        // placeholders are removed.
                        if (EmailInStr || OfficeInStr || DescriptionInStr || UPNInStr)
                        {
                            if (Entry != null)
                            {
                                User = AD_WEB.GetUserInfoNew(UserName, Entry);
                            }
                        }

                        if (EmailInStr)
                        {
                            if (User == null)
                            {
                                SMSCodeDummy = SMSCodeDummy.Replace("<Email>", "");
                            }
                            else
                            {
                                string Email = "";
                                // Directory attributes can be absent or have several values; the
                                // first value is used, and an absent attribute gives an empty
                                // string.
                                if (User.Properties["mail"].Count > 0)
                                {
                                    Email = User.Properties["mail"][0].ToString();
                                }

                                SMSCodeDummy = SMSCodeDummy.Replace("<Email>", Email);
                            }
                        }

                        if (OfficeInStr)
                        {
                            if (User == null)
                            {
                                SMSCodeDummy = SMSCodeDummy.Replace("<Office>", "");
                            }
                            else
                            {
                                string Office = "";
                                if (User.Properties["physicalDeliveryOfficeName"].Count > 0)
                                {
                                    Office = User.Properties["physicalDeliveryOfficeName"][0].ToString();
                                }

                                SMSCodeDummy = SMSCodeDummy.Replace("<Office>", Office);
                            }
                        }

                        if (DescriptionInStr)
                        {
                            if (User == null)
                            {
                                SMSCodeDummy = SMSCodeDummy.Replace("<Description>", "");
                            }
                            else
                            {
                                string Description = "";
                                if (User.Properties["Description"].Count > 0)
                                {
                                    Description = User.Properties["Description"][0].ToString();
                                }

                                SMSCodeDummy = SMSCodeDummy.Replace("<Description>", Description);
                            }
                        }

                        // The directory UPN is used when present; otherwise the <UPN> placeholder
                        // is left for the database fallback below.
                        if (UPNInStr && (User != null) && (User.Properties["userPrincipalName"].Count > 0))
                        {
                            UPN = User.Properties["userPrincipalName"][0].ToString();

                            SMSCodeDummy = SMSCodeDummy.Replace("<UPN>", UPN);
                        }

                        // NetBiosName keeps its value across rows, so a row without an entry uses
                        // the name found for an earlier row.
                        if ((NetBiosNameInStr) && (Entry != null)) { NetBiosName = AD_WEB.GetNetBiosName(Entry.Path, Entry); }

                        if (NetBiosNameInStr) { SMSCodeDummy = SMSCodeDummy.Replace("<NetBiosName>", NetBiosName); }

                        // Runs only when the directory gave no UPN; a null result from
                        // GetADAttributeFromDB removes the placeholder.
                        if (UPNInStr && String.IsNullOrWhiteSpace(UPN))
                        {
                            var ADAttributeFromDB = await GetADAttributeFromDB(UserName, "userPrincipalName", "User");

                            if (ADAttributeFromDB == null) { UPN = ""; } else { UPN = ADAttributeFromDB.Value; }

                            SMSCodeDummy = SMSCodeDummy.Replace("<UPN>", UPN);
                        }


                        // Find DB fields

                        if (DBFieldsInStr)
                        {
                            // The user's row is matched on UserName regardless of case; a user
                            // missing from the second query gets "" for every field.
                            var UADBFieldDataset = DBFieldDataset.Find(x => x["UserName"].ToString().Equals(UserName, StringComparison.OrdinalIgnoreCase));

                            foreach (var UADBField in DBFields)
                            {
                                if (UADBFieldDataset != null)
                                {
                                    // A DBNull field becomes an empty string, so the branch using
                                    // ReplaceWithEmptyString is reached only when no row exists
                                    // for the user.
                                    var DBValueStr = UADBFieldDataset[UADBField] != DBNull.Value ? UADBFieldDataset[UADBField].ToString() : "";

                                    if (DBValueStr == null)
                                    {
                                        SMSCodeDummy = SMSCodeDummy.Replace("<" + UADBField + ">", ReplaceWithEmptyString);
                                    }
                                    else
                                    {
                                        SMSCodeDummy = SMSCodeDummy.Replace("<" + UADBField + ">", DBValueStr);
                                    }
                                }
                                else
                                {
                                    SMSCodeDummy = SMSCodeDummy.Replace("<" + UADBField + ">", ReplaceWithEmptyString);
                                }
                            }
                        }

                        // A text that ends up empty or whitespace sends nothing, and RowUserName
                        // is still updated so repeats of this user are skipped too.
                        if (!String.IsNullOrWhiteSpace(SMSCodeDummy))
                        {
                            if (Options.SendToGuardian)
                            {
                                // A guardian gets a message when they have a phone or a mail, so
                                // an entry can carry only an e-mail address.
                                if (((Row["RealGuardian1MobilePhoneNumber"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["RealGuardian1MobilePhoneNumber"].ToString()))) || ((Row["RealGuardian1Mail"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["RealGuardian1Mail"].ToString()))))
                                {
                                    var SMS = new SMS();

                                    // The phone is set only when it is numeric once plus signs and
                                    // spaces are removed; "+12 34 56" is tested as "123456" but
                                    // stored with its original formatting.
                                    if (IsNumeric(Guardian1MobilePhone.Replace("+", "").Replace(" ", "")))
                                    {
                                        SMS.PhoneNumber = Guardian1MobilePhone;
                                    }

                                    SMS.EMail = Row["RealGuardian1Mail"] == DBNull.Value ? "" : Row["RealGuardian1Mail"].ToString();
                                    SMS.Domain = Row["FQDNAddUser"].ToString();
                                    SMS.Username = UserName;
                                    // Cuts the text to Options.MaxLength: with 160 a 200-character
                                    // text keeps its first 160 characters, while a 90-character
                                    // text is unchanged.
                                    SMS.Message = SMSCodeDummy.Substring(0, (Options.MaxLength > SMSCodeDummy.Length ? SMSCodeDummy.Length : Options.MaxLength));
                                    // The cast requires NeverReceiveSMS to be a non-null bit
                                    // column; a DBNull value throws InvalidCastException.
                                    SMS.NeverReceiveSMS = (Boolean)Row["NeverReceiveSMS"];

                                    SMSArr.Add(SMS);
                                }

                                if (((Row["RealGuardian2MobilePhoneNumber"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["RealGuardian2MobilePhoneNumber"].ToString()))) || ((Row["RealGuardian2Mail"] != DBNull.Value) && (!String.IsNullOrWhiteSpace(Row["RealGuardian2Mail"].ToString()))))
                                {
                                    var SMS = new SMS();

                                    if (IsNumeric(Guardian2MobilePhone.Replace("+", "").Replace(" ", "")))
                                    {
                                        SMS.PhoneNumber = Guardian2MobilePhone;
                                    }

                                    SMS.EMail = Row["RealGuardian2Mail"] == DBNull.Value ? "" : Row["RealGuardian2Mail"].ToString();
                                    SMS.Domain = Row["FQDNAddUser"].ToString();
                                    SMS.Username = UserName;
                                    SMS.Message = SMSCodeDummy.Substring(0, (Options.MaxLength > SMSCodeDummy.Length ? SMSCodeDummy.Length : Options.MaxLength));
                                    SMS.NeverReceiveSMS = (Boolean)Row["NeverReceiveSMS"];

                                    SMSArr.Add(SMS);
                                }
                            }
                            else
                            {
                                // Without guardians the user gets one message to their own mobile
                                // phone and the resolved RealEmail, which is an empty string when
                                // the query found no address.
                                var SMS = new SMS();

                                if (IsNumeric(MobilePhone.Replace("+", "").Replace(" ", "")))
                                {
                                    SMS.PhoneNumber = MobilePhone;
                                }

                                SMS.EMail = Row["RealEmail"].ToString();
                                SMS.Domain = Row["FQDNAddUser"].ToString();
                                SMS.Username = UserName;
                                SMS.Message = SMSCodeDummy.Substring(0, (Options.MaxLength > SMSCodeDummy.Length ? SMSCodeDummy.Length : Options.MaxLength));
                                SMS.NeverReceiveSMS = (Boolean)Row["NeverReceiveSMS"];

                                SMSArr.Add(SMS);
                            }
                        }

                        // Set after the message is built so the next row can tell whether it
                        // belongs to the same user.
                        RowUserName = UserName;

                        User = null;
                    }
                }
            }

            // The list keeps the row order of the main query, with guardian 1 before guardian 2
            // for the same user.
            return SMSArr;
        }
    }
}
