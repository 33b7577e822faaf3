/*
 * Copies guest and multiple-user accounts into either the import staging tables or the live
 * student and activity tables, purges accounts whose end date and grace period have passed, builds
 * encrypted image-handler URLs, converts images between files, bytes and Base64, and starts one
 * instance of a given class per configured ini file. The runner reads the ini-file JSON, picks a
 * concurrency limit, opens the shared log file only when a named ini file exists, builds each
 * instance by reflection and awaits its Run method behind RunIniFilesAsyncLock. Every SQL batch
 * uses the shared CommandTimeOut and TimeZoneOffsetString.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.XPath;
using System.Diagnostics;
using Microsoft.Data.SqlClient;
using ELDANOR;
using ELDANOR.Common;
using ELDANOR.Common.IniFileSettings;
using ELDANOR.Data.Utilities;

namespace UserManagement;

public partial class UserManagement
{
    /// <summary>
    /// Runs three INSERT ... SELECT statements in one batch: guest accounts into the user table,
    /// then their templates into the activity table and the activity web table. Rows that already
    /// exist are skipped, so repeated calls add only new accounts and new templates. The caller's
    /// connection is used when given; otherwise the shared SQLDBConnection is used.
    /// </summary>
    public async Task CopyGuestUsersToTables(bool CopyToImportFromDB, SqlConnection? LocalSQLDBConnection = null)
    {
        string DestinationTable;
        string DestinationTableActivity;
        string DestinationTableActivityWeb;
        // True targets the ImportFromDB staging tables and false targets the live Students and
        // activity tables; the table names are the only difference between the two runs of the
        // batch.
        if (CopyToImportFromDB)
        {
            DestinationTable = "ImportFromDB";
            DestinationTableActivity = "ImportFromDB_Aktivitet";
            DestinationTableActivityWeb = "ImportFromDB_Aktivitet_Web";
        }
        else
        {
            DestinationTable = "Students";
            DestinationTableActivity = "Table_Aktivitet";
            DestinationTableActivityWeb = "Table_Aktivitet_Web";
        }

        // @GetDate is the current UTC time shifted by the configured offset, and Convert(Date,
        // ...) then drops the time part. A guest whose EndDato equals that local date still
        // qualifies, and a null EndDato never expires. Columns are filled by position, so
        // PhoneNumber lands in WorkPhoneNumber, ContactPerson in Guardian1Name and MailAddress in
        // PrivateMail. The value 3 appears both as the inserted UserTypes_ID and in the NOT IN
        // check, so a guest already stored with that type is not inserted twice. The phone
        // subqueries use TOP 1 with no ORDER BY, so any one matching row may be taken when a user
        // has several numbers.
        var cmd = new SqlCommand(@"
            Declare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), @TimeZoneOffset)

            -- Insert into " + DestinationTable + @"
            Insert Into " + DestinationTable + @" (Template, PrimaryTemplate, TemplateNumber, PrimaryTemplateNumber, UserTypes_ID, Action, StudieNr, Fornavne, Efternavn, FullName, CPR
            , AktivitetsID, Aktivitet, Kort_Betegnelse, StartDato, SlutDato, Aktiviteter_StartDato, Aktiviteter_SlutDato, InitialPassword, AdminSystems_ID, AdminSystem, UserType, RecordType
            , IDFromAdministrativeSystem, ELDANOR_IDFromAdministrativeSystem, CompanyName, PrivateMail, WorkPhoneNumber, Guardian1Name, Remarks, UserDomain, MobilePhone)
            Select Template, Template As PrimaryTemplate, ConfigurationTable.Number As TemplateNumber, ConfigurationTable.Number As PrimaryTemplateNumber, " +
                                 3 + @" As UserTypes_ID
            , 'Add' As Action, UserName As StudieNr, FirstName As Fornavne, LastName As Efternavn, RTrim(LTrim((FirstName + ' ' + LastName))) As Fullname, UserName As CPR, Template As AktivitetsID, Template As Aktivitet, Template As Kort_Betegnelse
            , Format(StartDato, 'dd-MM-yyyy') As StartDato, Format(EndDato, 'dd-MM-yyyy') As SlutDato, Format(StartDato, 'dd-MM-yyyy') As Aktiviteter_StartDato, Format(EndDato, 'dd-MM-yyyy') As Aktiviteter_SlutDato
            , InitialPassword, " + 31 + @" As AdminSystems_ID, 'Guest Users' As AdminSystem, 'Guest Users' As UserType, 'Guest Users' As RecordType, UserName As IDFromAdministrativeSystem, UserName As ELDANOR_IDFromAdministrativeSystem, CompanyName, MailAddress
            , (Select TOP 1 PhoneNumber From ActivitiesSMSPhoneNumbers where UserName = GuestUsers.UserName) As PhoneNumber
            , ContactPerson, Remarks, ConfigurationTable.FQDNAddUser
            , (Select TOP 1 PhoneNumber From ActivitiesSMSPhoneNumbers where UserName = GuestUsers.UserName) As MobilePhone
            From GuestUsers
            Join ConfigurationTable On (GuestUsers.ConfigurationTable_ID = ConfigurationTable.Number)
            Where
            (UserName Not In (Select Distinct StudieNr From " + DestinationTable + @" Where (StudieNr = UserName) And (UserTypes_ID = " +
                                 3 + @")))
            And ((GuestUsers.EndDato >= Convert(Date, @GetDate)) Or (GuestUsers.EndDato Is Null))
            And (UserName <> '')
            
            -- Insert into " + DestinationTableActivity + @"
            Insert Into " + DestinationTableActivity + @" (ActivityID, AKTIVITET, Kort_Betegnelse, Semester, Betegnelse, Template, ActivityDomain, ADRunTemplate)
            Select Distinct Template As ActivityID, Template As Aktivitet, Template As Kort_Betegnelse, '' As Semester, Template As Betegnelse, Template, ConfigurationTable.FQDNAddUser As ActivityDomain, Template As ADRunTemplate
            From GuestUsers
            Join ConfigurationTable On (GuestUsers.ConfigurationTable_ID = ConfigurationTable.Number)
            Where
            (Template Not In (Select Distinct AKTIVITET From " + DestinationTableActivity + @" Where (AKTIVITET = Template)))
            And ((GuestUsers.EndDato >= Convert(Date, @GetDate)) Or (GuestUsers.EndDato Is Null))
            And (UserName <> '')
            
            -- Insert into " + DestinationTableActivityWeb + @"
            Insert Into " + DestinationTableActivityWeb + @" (ActivityID, AKTIVITET, AccessGroup)
            Select Distinct Template As ActivityID, Template As Aktivitet, '' As AccessGroup
            From GuestUsers
            Join ConfigurationTable On (GuestUsers.ConfigurationTable_ID = ConfigurationTable.Number)
            Where
            (Template Not In (Select Distinct AKTIVITET From " + DestinationTableActivityWeb + @" Where (AKTIVITET = Template)))
            And ((GuestUsers.EndDato >= Convert(Date, @GetDate)) Or (GuestUsers.EndDato Is Null))
            And (UserName <> '')
            ", LocalSQLDBConnection ?? SQLDBConnection);
        // The offset string is handed to SWITCHOFFSET inside SQL, so its format must be one that
        // SWITCHOFFSET accepts.
        cmd.Parameters.AddWithValue("@TimeZoneOffset", TimeZoneOffsetString ?? string.Empty);
        cmd.CommandTimeout = CommandTimeOut;
        // All three inserts run as a single batch in one round trip; the shown code opens no
        // transaction around them.
        await cmd.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Same three-step copy as CopyGuestUsersToTables, but for MultipleUsers rows. Each account is
    /// named only by UserName, and it is grouped into activities by GroupName instead of by
    /// Template.
    /// </summary>
    public async Task CopyMultipleUsersToTables(bool CopyToImportFromDB, SqlConnection? LocalSQLDBConnection = null)
    {
        string DestinationTable;
        string DestinationTableActivity;
        string DestinationTableActivityWeb;
        if (CopyToImportFromDB)
        {
            DestinationTable = "ImportFromDB";
            DestinationTableActivity = "ImportFromDB_Aktivitet";
            DestinationTableActivityWeb = "ImportFromDB_Aktivitet_Web";
        }
        else
        {
            DestinationTable = "Students";
            DestinationTableActivity = "Table_Aktivitet";
            DestinationTableActivityWeb = "Table_Aktivitet_Web";
        }

        // UserName fills StudieNr, Fornavne, FullName, CPR and both ID columns, and Efternavn is
        // left empty. AktivitetsID and Aktivitet come from GroupName while Kort_Betegnelse keeps
        // Template. The activity tables are keyed on GroupName, so two groups that share one
        // template give two activity rows. The value 2 is both the inserted UserTypes_ID and the
        // type checked for duplicates. Expiry works as in the guest batch: an EndDato on or after
        // today's local date, or null, is kept.
        var cmd = new SqlCommand(@"
            Declare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), @TimeZoneOffset)

            -- Insert into " + DestinationTable + @"
            Insert Into " + DestinationTable + @" (Template, PrimaryTemplate, TemplateNumber, PrimaryTemplateNumber, UserTypes_ID, Action, StudieNr, Fornavne, Efternavn, FullName, CPR
            , AktivitetsID, Aktivitet, Kort_Betegnelse, StartDato, SlutDato, Aktiviteter_StartDato, Aktiviteter_SlutDato, InitialPassword, AdminSystems_ID, AdminSystem, UserType, RecordType
            , IDFromAdministrativeSystem, ELDANOR_IDFromAdministrativeSystem, UserDomain)
            Select Template, Template As PrimaryTemplate, ConfigurationTable.Number As TemplateNumber, ConfigurationTable.Number As PrimaryTemplateNumber, " +
                                 2 + @" As UserTypes_ID
            , 'Add' As Action, UserName As StudieNr, UserName As Fornavne, '' As Efternavn, UserName As FullName, UserName As CPR, GroupName As AktivitetsID, GroupName As Aktivitet, Template As Kort_Betegnelse
            , Format(StartDato, 'dd-MM-yyyy') As StartDato, Format(EndDato, 'dd-MM-yyyy') As SlutDato, Format(StartDato, 'dd-MM-yyyy') As Aktiviteter_StartDato, Format(EndDato, 'dd-MM-yyyy') As Aktiviteter_SlutDato
            , InitialPassword, " + 32 + @" As AdminSystems_ID, 'Multiple Users' As AdminSystem, 'Multiple Users' As UserType, 'Multiple Users' As RecordType, UserName As IDFromAdministrativeSystem, UserName As ELDANOR_IDFromAdministrativeSystem, ConfigurationTable.FQDNAddUser
            From MultipleUsers
            Join ConfigurationTable On (MultipleUsers.ConfigurationTable_ID = ConfigurationTable.Number)
            Where
            (UserName Not In (Select Distinct StudieNr From " + DestinationTable + @" Where (StudieNr = UserName) And (UserTypes_ID = " +
                                 2 + @")))
            And ((MultipleUsers.EndDato >= Convert(Date, @GetDate)) Or (MultipleUsers.EndDato Is Null)) 
            And (UserName <> '')
            
            -- Insert into " + DestinationTableActivity + @"
            Insert Into " + DestinationTableActivity + @" (ActivityID, AKTIVITET, Template, ActivityDomain, ADRunTemplate)
            Select Distinct GroupName As ActivityID, GroupName As Aktivitet, Template, ConfigurationTable.FQDNAddUser As ActivityDomain, Template As ADRunTemplate
            From MultipleUsers
            Join ConfigurationTable On (MultipleUsers.ConfigurationTable_ID = ConfigurationTable.Number)
            Where
            (GroupName Not In (Select Distinct AKTIVITET From " + DestinationTableActivity + @" Where (AKTIVITET = GroupName)))
            And ((MultipleUsers.EndDato >= Convert(Date, @GetDate)) Or (MultipleUsers.EndDato Is Null))
            And (UserName <> '')
            
            -- Insert into " + DestinationTableActivityWeb + @"
            Insert Into " + DestinationTableActivityWeb + @" (ActivityID, AKTIVITET, AccessGroup)
            Select Distinct GroupName As ActivityID, GroupName As Aktivitet, '' As AccessGroup
            From MultipleUsers
            Join ConfigurationTable On (MultipleUsers.ConfigurationTable_ID = ConfigurationTable.Number)
            Where
            (GroupName Not In (Select Distinct AKTIVITET From " + DestinationTableActivityWeb + @" Where (AKTIVITET = GroupName)))
            And ((MultipleUsers.EndDato >= Convert(Date, @GetDate)) Or (MultipleUsers.EndDato Is Null)) 
            And (UserName <> '') 
            ", LocalSQLDBConnection ?? SQLDBConnection);
        // Uses the same offset parameter as the guest copy, so "today" is the same local date in
        // both batches.
        cmd.Parameters.AddWithValue("@TimeZoneOffset", TimeZoneOffsetString ?? string.Empty);
        cmd.CommandTimeout = CommandTimeOut;
        await cmd.ExecuteNonQueryAsync();
    }


    /// <summary>
    /// Deletes guest rows whose end date plus the per-configuration grace days lies before today's
    /// local date. A null DisableUsersNumericUpDown counts as zero days. A null EndDato makes the
    /// comparison unknown, so such rows are never deleted. Example: EndDato on day 10 with a grace
    /// of 7 keeps the row through day 17, and it is removed from day 18 on. This method always uses
    /// SQLDBConnection and takes no connection argument.
    /// </summary>
    public async Task DeleteGuestUsersFromDB()
    {
        var cmd = new SqlCommand(@"
Declare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), @TimeZoneOffset)

Delete GuestUsers
Where
(GuestUsers_ID In (
Select GuestUsers.GuestUsers_ID
From GuestUsers
Join ConfigurationTable On (GuestUsers.ConfigurationTable_ID = ConfigurationTable.Number)
Where
(DateAdd(day, IsNull(ConfigurationTable.DisableUsersNumericUpDown, 0), Convert(Date, EndDato)) < Convert(Date, @GetDate)))
)
", SQLDBConnection);
        cmd.Parameters.AddWithValue("@TimeZoneOffset", TimeZoneOffsetString ?? string.Empty);
        cmd.CommandTimeout = CommandTimeOut;
        await cmd.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Same expiry rule as DeleteGuestUsersFromDB, applied to MultipleUsers. The end date is
    /// shifted by the configuration's grace days (zero when null) and compared with today's local
    /// date, and rows with a null EndDato stay.
    /// </summary>
    public async Task DeleteMultipleUsersFromDB()
    {
        //****************************************************************
        //* Slet kun Brugerkonti der er udløbet datomæssigt              *
        //****************************************************************
        var cmd = new SqlCommand(@"
Declare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), @TimeZoneOffset)

Delete MultipleUsers
Where (MultipleUsers_ID In (
Select MultipleUsers.MultipleUsers_ID
From MultipleUsers
Join ConfigurationTable On (MultipleUsers.ConfigurationTable_ID = ConfigurationTable.Number)
Where 
(DateAdd(day, IsNull(ConfigurationTable.DisableUsersNumericUpDown, 0), Convert(Date, EndDato)) < Convert(Date, @GetDate)))
)
",
            SQLDBConnection);
        cmd.Parameters.AddWithValue("@TimeZoneOffset", TimeZoneOffsetString ?? string.Empty);
        cmd.CommandTimeout = CommandTimeOut;
        await cmd.ExecuteNonQueryAsync();
    }
    
    
    /// <summary>
    /// Builds a relative URL to the authenticated image handler. The id, type and username values
    /// are each encrypted with sPicHash, and only returndefault is sent as plain text ("True" or
    /// "False"). Every "+" in the ciphertext becomes "%2b", because a raw plus in a query string
    /// decodes to a space and the value would no longer decrypt. No other characters are escaped.
    /// </summary>
    public string GetImage(string username, PictureTypes pictureType, string pictureID, bool returnDefault = true)
    {
        return "/webservices/getImage.ashx?id=" 
               + PasswordCrypto.Encrypt(pictureID, sPicHash).Replace("+", "%2b") 
               + "&type=" 
               + PasswordCrypto.Encrypt(pictureType.ToString(), sPicHash).Replace("+", "%2b") 
               + "&username=" 
               + PasswordCrypto.Encrypt(username, sPicHash).Replace("+", "%2b") 
               + "&returndefault=" 
               + returnDefault.ToString();
    }

    /// <summary>
    /// Same handler URL without a username, so the handler gets only the picture id, its type and
    /// the default flag.
    /// </summary>
    public string GetImage(PictureTypes pictureType, string pictureID, bool returnDefault = true)
    {
        return "/webservices/getImage.ashx?id=" 
               + PasswordCrypto.Encrypt(pictureID, sPicHash).Replace("+", "%2b") 
               + "&type=" 
               + PasswordCrypto.Encrypt(pictureType.ToString(), sPicHash).Replace("+", "%2b") + "&returndefault=" + returnDefault;
    }


    
    /// <summary>
    /// Adds the size as the integer value of the PictureSize member, turned into text and encrypted
    /// like the other values, so the handler must decrypt it and parse it back to a number.
    /// </summary>
    public string GetImage(PictureTypes pictureType, string pictureID, PictureSize pictureSize, bool returnDefault = true)
    {
        return "/webservices/getImage.ashx?id=" 
               + PasswordCrypto.Encrypt(pictureID, sPicHash).Replace("+", "%2b") 
               + "&type=" 
               + PasswordCrypto.Encrypt(pictureType.ToString(), sPicHash).Replace("+", "%2b") 
               + "&picturesize=" 
               + PasswordCrypto.Encrypt(((int)pictureSize).ToString(), sPicHash).Replace("+", "%2b") 
               + "&returndefault=" + returnDefault;
    }


    /// <summary>
    /// Same query as the username overload of GetImage, but pointed at the anonymous handler path,
    /// so the request goes to the endpoint for callers who are not signed in.
    /// </summary>
    public string GetImageAnonymous(string username, PictureTypes pictureType, string pictureID, bool returnDefault = true)
    {
        return "/WebServicesAnonymous/getImage.ashx?id=" 
               + PasswordCrypto.Encrypt(pictureID, sPicHash).Replace("+", "%2b") 
               + "&type=" 
               + PasswordCrypto.Encrypt(pictureType.ToString(), sPicHash).Replace("+", "%2b") 
               + "&username=" 
               + PasswordCrypto.Encrypt(username, sPicHash).Replace("+", "%2b") 
               + "&returndefault=" + returnDefault;
    }


    
    /// <summary>
    /// Anonymous handler URL that also carries the username and the encrypted integer picture size.
    /// </summary>
    public string GetImageAnonymous(string username, PictureTypes pictureType, string pictureID, PictureSize pictureSize, bool returnDefault = true)
    {
        return "/WebServicesAnonymous/getImage.ashx?id=" 
               + PasswordCrypto.Encrypt(pictureID, sPicHash).Replace("+", "%2b") 
               + "&type=" 
               + PasswordCrypto.Encrypt(pictureType.ToString(), sPicHash).Replace("+", "%2b") 
               + "&username=" 
               + PasswordCrypto.Encrypt(username, sPicHash).Replace("+", "%2b") 
               + "&picturesize=" 
               + PasswordCrypto.Encrypt(((int)pictureSize).ToString(), sPicHash).Replace("+", "%2b") 
               + "&returndefault=" + returnDefault;
    }


    /// <summary>
    /// Encodes the image in the given format into memory and returns the bytes as Base64. The
    /// result is about four characters for every three bytes.
    /// </summary>
    public string ImageToBase64(Image image, System.Drawing.Imaging.ImageFormat format)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            // Convert Image to byte[]
            image.Save(ms, format);
            byte[] imageBytes = ms.ToArray();

            // Convert byte[] to Base64 String
            string base64String = Convert.ToBase64String(imageBytes);
            return base64String;
        }
    }

    /// <summary>
    /// Keeps the file's own encoding by passing image.RawFormat, so a JPEG stays JPEG. The using
    /// declaration disposes the image only after the conversion returns, and the file stays locked
    /// by GDI+ until then.
    /// </summary>
    public string ImageToBase64(string PicturePath)
    {
        using Image image = Image.FromFile(PicturePath);
        return ImageToBase64(image, image.RawFormat);
    }

    /// <summary>
    /// Decodes Base64 into a GDI+ image backed by a MemoryStream over the decoded bytes. GDI+ needs
    /// that stream to stay open for as long as the image is used, so the stream is not disposed
    /// here. Input that is not valid Base64 makes Convert.FromBase64String throw a FormatException.
    /// </summary>
    public Image Base64ToImage(string base64String)
    {
        // Convert Base64 String to byte[]
        byte[] imageBytes = Convert.FromBase64String(base64String);
        MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length);

        // Convert byte[] to Image
        ms.Write(imageBytes, 0, imageBytes.Length);
        Image image = Image.FromStream(ms, true);
        return image;
    }

    /// <summary>
    /// Same encoding step as ImageToBase64, returning the raw bytes instead of text.
    /// </summary>
    public byte[] ImageToByteArray(Image imageIn, System.Drawing.Imaging.ImageFormat format)
    {
        using (var ms = new MemoryStream())
        {
            imageIn.Save(ms, format);
            return ms.ToArray();
        }
    }

    /// <summary>
    /// Reads the file and re-encodes it in its own RawFormat, so the bytes may differ from the file
    /// on disk even though the format is the same.
    /// </summary>
    public byte[] ImageToByteArray(string PicturePath)
    {
        using Image image = Image.FromFile(PicturePath);
        return ImageToByteArray(image, image.RawFormat);
    }

    /// <summary>
    /// Scales the whole source picture to exactly width by height with high-quality bicubic
    /// sampling, ignoring the aspect ratio. Example: a 400x300 picture resized to 100x100 is
    /// squashed to the square. The new bitmap keeps the source pixel format and is saved to
    /// imgFileName in the requested format.
    /// </summary>
    public void ResizeImageFromFileToFile(string fileName, string imgFileName, System.Drawing.Imaging.ImageFormat format, int width, int height)
    {
        using (var image = Image.FromFile(fileName))
        {
            var newImage = new Bitmap(width, height, image.PixelFormat);
            var canvas = Graphics.FromImage(newImage);
            canvas.CompositingQuality = CompositingQuality.HighQuality;
            canvas.SmoothingMode = SmoothingMode.HighQuality;
            canvas.InterpolationMode = InterpolationMode.HighQualityBicubic;

            var destRect = new Rectangle(0, 0, width, height);
            canvas.DrawImage(image, destRect);
            newImage.Save(imgFileName, format);
        }
    }

    #region RunProgram
    // https://learn.microsoft.com/en-us/dotnet/standard/concurrency-programming/concurrent-and-parallel-programming
    // https://learn.microsoft.com/en-us/dotnet/api/system.reflection.methodinfo.invoke?view=net-8.0#system-reflection-methodinfo-invoke(system-object-system-object()))
    // https://stackoverflow.com/questions/332086/c-sharp-dynamically-calling-an-overloaded-method

    public async Task RunInstances(Type Class, bool CheckIfRunning = true)
    {
        // Returns before any work when CheckIfProgramIsRunning reports another running copy;
        // callers pass false to skip that check.
        if (CheckIfRunning && CheckIfProgramIsRunning())
        {
            return;
        }

        // Keeps every command-line argument except the program path and the ini-file switch in the
        // shared Parameters field.
        Parameters = GetParametersWithoutIniFile();

        IniFilesSetting IniFilesSetting = await GetIniFiles();
        // Looks up the limit for a program (not a service). When no rule matches, it falls back to
        // MaxConcurrency for the lock count, and RunIniFiles waits on this lock before each Run
        // call.
        Concurrency Concurrency = GetConcurrency(IniFilesSetting, false);
        RunIniFilesAsyncLock = new(Concurrency == null ? MaxConcurrency : Concurrency.MaxConcurrency);

        try
        {

            // The log file is created only when at least one ini file has a name. Without a name,
            // Write2LogFileAsync in RunIniFiles relies on the description being blank.
            if (IniFilesUsed(IniFilesSetting))
            {
                CreateLogFile();
                await Write2LogFileAsync("Program Starting");
            }

            // Starts one task per ini file at once. Constructors and log writes run at the same
            // time, and only the Run calls wait for the lock.
            var Tasks = new List<Task>();
            foreach (IniFile IniFile in IniFilesSetting.IniFiles)
            {
                RunIniFiles RunIniFilesSetting = new()
                { Class = Class, IniFile = IniFile};
                Tasks.Add(RunIniFiles(RunIniFilesSetting));
            }

            // When a task fails outside its own try, such as a constructor exception, Task.WhenAll
            // rethrows it here. The catch below logs only the message of that first exception.
            await Task.WhenAll(Tasks);

        }
        catch (Exception ex)
        {
            objEventLog.WriteEntry("(" + GetActualAsyncMethodName("RunInstances") + ") Error" + Environment.NewLine + string.Join(Environment.NewLine, ex.Message), EventLogEntryType.Error);
        }
        finally
        {
            // Closes the log under the same condition used to open it, so CreateLogFile and
            // CloseLogFileAsync stay paired.
            if (IniFilesUsed(IniFilesSetting))
            {
                await CloseLogFileAsync();
            }
        }
    }

    /// <summary>
    /// Service variant of RunInstances. It skips the running-copy check, passes the logger to each
    /// constructor after the IniFile, and passes a keep-running flag and the stopping token to each
    /// Run call. With no matching concurrency rule, the lock allows 1000 concurrent Run calls.
    /// </summary>
    public async Task RunInstanceService(Type Class, object _logger, CancellationToken stoppingToken)
    {
        IniFilesSetting IniFilesSetting = await GetIniFiles();
        Concurrency Concurrency = GetConcurrency(IniFilesSetting, true);
        RunIniFilesAsyncLock = new(Concurrency == null ? 1000 : Concurrency.MaxConcurrency);

        try
        {
            if (IniFilesUsed(IniFilesSetting))
            {
                CreateLogFile();
                await Write2LogFileAsync("Program Starting");
            }

            var Tasks = new List<Task>();
            foreach (IniFile IniFile in IniFilesSetting.IniFiles)
            {
                // KeepServiceRunning is true when the ini file has no description or no
                // concurrency rule was found. In that case a cancellation from Run is not written
                // to the event log.
                RunIniFiles RunIniFilesSetting = new()
                {
                    Class = Class, IniFile = IniFile,
                    ClassArguments = [_logger],
                    StoppingToken = stoppingToken,
                    KeepServiceRunning = string.IsNullOrWhiteSpace(IniFile.Description) || Concurrency == null
                };
                Tasks.Add(RunIniFiles(RunIniFilesSetting));
            }

            await Task.WhenAll(Tasks);

        }
        catch (Exception ex)
        {
            objEventLog.WriteEntry("(" + GetActualAsyncMethodName("RunInstanceService") + ") Error" + Environment.NewLine + string.Join(Environment.NewLine, ex.Message), EventLogEntryType.Error);
        }
        finally
        {
            if (IniFilesUsed(IniFilesSetting))
            {
                await CloseLogFileAsync();
            }
        }
    }

    /// <summary>
    /// Three-step lookup that returns the first match, or null: a rule named after ScriptName with
    /// or without ".exe"; then a "Services" or "Programs" rule, depending on IsService; then "*".
    /// Names are compared without regard to case, and rules with MaxConcurrency 0 are never chosen.
    /// Example: ScriptName "Sync" with rules {"*",4}, {"Programs",2}, {"sync.exe",8} gives 8, and
    /// without "sync.exe" a program gets 2.
    /// </summary>
    private Concurrency GetConcurrency(IniFilesSetting IniFilesSetting, bool IsService)
    {
        return IniFilesSetting.Concurrency.FirstOrDefault(
            x => x.MaxConcurrency != 0 && (
                x.ProgramName.Equals(ScriptName, StringComparison.OrdinalIgnoreCase) 
                || x.ProgramName.Equals(ScriptName + ".exe", StringComparison.OrdinalIgnoreCase)
            )
        ) ?? IniFilesSetting.Concurrency.FirstOrDefault(
            x => x.MaxConcurrency != 0 && x.ProgramName.Equals(IsService ? "Services" : "Programs", StringComparison.OrdinalIgnoreCase)
        ) ?? IniFilesSetting.Concurrency.FirstOrDefault(
            x => x.MaxConcurrency != 0 && x.ProgramName.Equals("*", StringComparison.OrdinalIgnoreCase)
        );
    }

    /// <summary>
    /// Builds one instance of the target class and awaits its Run method while holding a slot of
    /// RunIniFilesAsyncLock. The lock is released in finally, so a failed Run still frees its slot.
    /// </summary>
    private async Task RunIniFiles(RunIniFiles RunIniFiles)
        {
            // Constructor arguments are the IniFile first, then any ClassArguments. The target
            // class needs a public constructor with exactly that shape, or
            // Activator.CreateInstance throws.
            List<object> Parameters = [RunIniFiles.IniFile];
            if (RunIniFiles.ClassArguments != null) Parameters.AddRange(RunIniFiles.ClassArguments);

            // Run receives KeepServiceRunning, then StoppingToken, then RunArguments, each only
            // when set. When nothing is set the list becomes null, so the parameterless Run is
            // invoked. Example: the service path passes (bool, CancellationToken), and a plain
            // RunInstances call with no RunArguments passes nothing.
            List<object> paraRun = [];
            if (RunIniFiles.KeepServiceRunning != null) paraRun.Add(RunIniFiles.KeepServiceRunning);
            if (RunIniFiles.StoppingToken != null) paraRun.Add(RunIniFiles.StoppingToken);
            if (RunIniFiles.RunArguments != null) paraRun.AddRange(RunIniFiles.RunArguments);
            if (paraRun.Count == 0) paraRun = null;

            // Created before the lock is taken, so constructors are not limited by the concurrency
            // setting.
            object? Instance = Activator.CreateInstance(RunIniFiles.Class, Parameters?.ToArray());
            if (!string.IsNullOrWhiteSpace(RunIniFiles.IniFile.Description))
            {
                await Write2LogFileAsync("Run instance = " + RunIniFiles.IniFile.Description);
            }

            List<MethodInfo> Methods = GetMethods(RunIniFiles.Class);

            // Takes the first public instance method named Run, ignoring case. With several
            // overloads, that first match must accept the argument list built above.
            MethodInfo? Method = Methods.FirstOrDefault(x => x.Name.Equals("Run", StringComparison.OrdinalIgnoreCase));
            await RunIniFilesAsyncLock.WaitAsync();
            
            try
            {

                // Run must return a Task. An exception thrown before its first await arrives
                // wrapped by reflection and lands in the general catch, and a later exception
                // surfaces from the await.
                await (Task)Method.Invoke(Instance, paraRun?.ToArray());
            }
            catch (TaskCanceledException ex)
            {
                // A cancellation is logged only when KeepServiceRunning is false, which means the
                // service path with both a description and a concurrency rule.
                if (RunIniFiles.KeepServiceRunning == false)
                {
                    objEventLog.WriteEntry("(" + GetActualAsyncMethodName("RunIniFiles") + ") Error" + Environment.NewLine + string.Join(Environment.NewLine, ex.Message), EventLogEntryType.Error);
                }
            }
            catch (Exception ex)
            {
                objEventLog.WriteEntry("(" + GetActualAsyncMethodName("RunIniFiles") + ") Error" + Environment.NewLine + string.Join(Environment.NewLine, ex.Message), EventLogEntryType.Error);
            }
            finally
            {
                RunIniFilesAsyncLock.Release();
            }
        }

    /// <summary>
    /// Includes inherited public instance methods as well as those declared on the type.
    /// </summary>
    private static List<MethodInfo> GetMethods(Type Assembly)
    {
        // Get all methods
        return Assembly.GetMethods(BindingFlags.Public | BindingFlags.Instance).ToList();
    }

    /// <summary>
    /// Reads the ini-file name from the last "/name:value" argument, matching the switch prefix
    /// regardless of case. The whole argument is lowercased before splitting, so the value comes
    /// back in lower case. Example: with IniFileParameterName "Ini", "/INI:Site.json" becomes
    /// "/ini:site.json", the prefix is restored to "/Ini:", and Name is "site.json".
    /// </summary>
    private IniFile SetIniFileParameter()
    {
        IniFile Result = new();
        foreach (var argument in Environment.GetCommandLineArgs().Skip(1))
        {
            if (argument.StartsWith($"/{IniFileParameterName}:", StringComparison.OrdinalIgnoreCase))
            {
                string Temp = argument;
                Temp = argument.ToLower().Replace($"/{IniFileParameterName}:".ToLower(), $"/{IniFileParameterName}:");

                Result.Name = Temp.Split([$"/{IniFileParameterName}:"], StringSplitOptions.RemoveEmptyEntries)[0];
            }
        }
        return Result;
    }

    /// <summary>
    /// Skip(1) drops element 0 of GetCommandLineArgs, which is the program path.
    /// </summary>
    private List<string> GetParametersWithoutIniFile()
    {
        List<string> Result = [];
        foreach (var argument in Environment.GetCommandLineArgs().Skip(1))
        {
            if (!argument.StartsWith($"/{IniFileParameterName}:", StringComparison.OrdinalIgnoreCase))
            {
                Result.Add(argument);
            }
        }
        return Result;
    }

    /// <summary>
    /// True only when the list holds an IniFile with a non-blank Name. The default single IniFile
    /// from GetIniFiles has none, so that case counts as no ini files.
    /// </summary>
    private bool IniFilesUsed(IniFilesSetting IniFilesSetting)
    {
        return IniFilesSetting.IniFiles != null && IniFilesSetting.IniFiles.Count != 0 
            && IniFilesSetting.IniFiles.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.Name)) != null;
    }


    /// <summary>
    /// Reads the ini-file JSON at Path + IniFilesName, allowing comments in it. It drops entries
    /// without Name or FileName and concurrency rules without a ProgramName or with MaxConcurrency
    /// 0, then applies SetIniFileFromParameters to what remains. When the file is missing, the
    /// result holds one empty IniFile, so callers still start exactly one instance.
    /// </summary>
    public async Task<IniFilesSetting> GetIniFiles()
    {
        if (File.Exists(Path + IniFilesName))
        {
            try
            {
                IniFilesSetting IniFilesSetting = JsonSerializer.Deserialize<IniFilesSetting>(File.ReadAllText(Path + IniFilesName),
                        new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip });

                IniFilesSetting.IniFiles.RemoveAll(
                    x => string.IsNullOrWhiteSpace(x.Name) || string.IsNullOrWhiteSpace(x.FileName));
                IniFilesSetting.Concurrency.RemoveAll(
                    x => string.IsNullOrWhiteSpace(x.ProgramName) || x.MaxConcurrency == 0);

                SetIniFileFromParameters(IniFilesSetting);
                
                return IniFilesSetting;
            }
            catch (ELDANORException ex)
            {
                CreateLogFile();
                await Write2LogFileAsync("Program Starting");
                await Write2LogFileAsync("Error" + Environment.NewLine + string.Join(Environment.NewLine, ex.Message));
                await CloseLogFileAsync();
                Environment.Exit(0);
                throw;
            }
            
        }
        else
        {
            // Collection-initializer syntax adds the empty IniFile to the IniFiles list that
            // IniFilesSetting creates itself.
            return new IniFilesSetting { IniFiles = { new IniFile() } };
        }
    }
    #endregion
}
