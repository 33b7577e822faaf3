/*
 * Plain data classes for course absence, grades, licensing, links, news, SMS logs, timetables,
 * user profiles and their settings, with almost no behaviour. Absence data nests three levels:
 * each CourseActivitiesModel holds ActivityModel entries, and each of those holds
 * CourseActivityModel rows, one per student. LicenseModel collects License and Module entries in
 * lists it creates empty. The only logic is rounding in AbsencePercent, NewsItem's constructors
 * and TimetableItem.DeepCopy. Everything else is property defaults that decide what a new instance
 * reports before anything is assigned.
 */
using System;
using System.Collections.Generic;

namespace ELDANOR.Data.Models
{
    /// <summary>
    /// Groups per-student absence rows under one activity. The array is not initialised, so it is
    /// null until a caller assigns it.
    /// </summary>
    public class ActivityModel
    {
        public string Activity { get; set; }
        public CourseActivityModel[] CourseActivityTable { get; set; }
    }
    /// <summary>
    /// Top level of the absence tree: one course and its activities. Activities starts null, not
    /// empty.
    /// </summary>
    public class CourseActivitiesModel
    {
        public string Course { get; set; }
        public ActivityModel[] Activities { get; set; }
    }
    /// <summary>
    /// One student's absence figures within an activity. AbsencePercent is stored as given and is
    /// not computed from the two minute counts here.
    /// </summary>
    public class CourseActivityModel
    {
        public string StudentName { get; set; }
        public int AvailableMinutes { get; set; }
        public int AbsenceMinutes { get; set; }
        /// <summary>
        /// Keeps the full precision that was assigned; only the getter rounds.
        /// </summary>
        private decimal _AbsencePercent;
        public decimal AbsencePercent
        {
            // decimal.Round with two digits and no mode uses banker's rounding (to even). So
            // 12.345 reads back as 12.34, 12.355 as 12.36, and 33.3333 as 33.33, while the field
            // keeps 33.3333.
            get { return decimal.Round(_AbsencePercent, 2); }
            set { _AbsencePercent = value; }
        }
    }
    /// <summary>
    /// IsFavourite is held as text, not bool, so callers compare or parse the string themselves.
    /// </summary>
    public class TeacherActivityModel
    {
        public string Activity { get; set; }
        public string Description { get; set; }
        public DateTime LastDate { get; set; }
        public string ActivityType { get; set; }
        public string IsFavourite { get; set; }
    }
    public class AboutItem
    {
        public string EldanorDataVersion { get; set; }
        public string EldanorVersion { get; set; }
        public string DatabaseVersion { get; set; }
        public string Licenses { get; set; }
    }
    /// <summary>
    /// A freshly built ErrorCode reports Code 1 until a caller sets it, so 0 is never the default
    /// here.
    /// </summary>
    public class ErrorCode
    {
        public int Code { get; set; } = 1;
        public string Message { get; set; }
    }
    /// <summary>
    /// Groups the push-notification credentials with an Id and Description. All values are plain
    /// strings with no defaults, so unset ones are null.
    /// </summary>
    public class PushNotificationSettings
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public string FcmServerApiKey { get; set; }
        public string PackageSid { get; set; }
        public string ClientSecret { get; set; }
        public string WnsAccessToken { get; set; }
        public string WnsTokenType { get; set; }
    }
    /// <summary>
    /// Flat grade record. Most coded values (grade, scale, type, evaluation form) sit beside their
    /// description and short-description text, so no lookup is needed to display them. ECTS is kept
    /// as a string.
    /// </summary>
    public class GradeItem
    {
        public DateTime DueDate { get; set; }
        public string GradesId { get; set; }
        public int GradesAdminServersId { get; set; }        
        public string EducationNumber { get; set; }
        public string EducationDescription { get; set; }
        public string EducationShortDescription { get; set; }
        public string Course { get; set; }
        public string CourseLevel { get; set; }
        public string CourseDescription { get; set; }
        public string CourseShortDescription { get; set; }
        public string GradeValue { get; set; }
        public string GradeValueDescription { get; set; }
        public string GradeScale { get; set; }
        public string GradeScaleDescription { get; set; }
        public string GradeScaleShortDescription { get; set; }
        public string GradeType { get; set; }
        public string GradeTypeDescription { get; set; }
        public string GradeTypeShortDescription { get; set; }
        public string Evaluation { get; set; }
        public string EvaluationForm { get; set; }
        public string EvaluationFormDescription { get; set; }
        public string EvaluationFormShortDescription { get; set; }
        public string Comment { get; set; }
        public string ECTS { get; set; }
    }
    /// <summary>
    /// One term's start and end. Unassigned values are DateTime.MinValue.
    /// </summary>
    public class GradeItemTerm
    {
        public DateTime TermStart { get; set; }
        public DateTime TermEnd { get; set; }
    }
    /// <summary>
    /// UseColumns and Terms are not initialised, so both are null until set, unlike the lists in
    /// LicenseModel.
    /// </summary>
    public class GradeSettings
    {
        public List<string> UseColumns { get; set; }
        public ELDANOR.Common.App.GradesViewType GradesViewType { get; set; }
        public List<GradeItemTerm> Terms { get; set; }

    }
    /// <summary>
    /// Container for the license types. It has no members of its own.
    /// </summary>
    public class LicenseManager
    {
        /// <summary>
        /// Aggregates license data. Licenses, Modules and LicenseTypes start as empty lists, so
        /// callers can Add or enumerate at once without a null check. LicenseInfoStr and
        /// CompanyName start as "" rather than null.
        /// </summary>
        public class LicenseModel
        {
            /// <summary>
            /// Identifier of the business license record
            /// </summary>
            public int ID { get; set; }
            /// <summary>
            /// LicenseKey is the licensekey that is used when relicensing, it is only created
            /// once for the first company license record (business license), also included in renwal file 
            /// </summary>
            public string LicenseKey { get; set; }
            public ELDANORExceptionCode ExceptionCode { get; set; }
            /// <summary>
            /// The time the license expires
            /// </summary>
            public DateTime? ExpirationDate { get; set; }
            /// <summary>
            /// CustomerID and Version default to 0 until assigned.
            /// </summary>
            public int CustomerID { get; set; }
            public string LicenseInfoStr { get; set; } = "";
            public int Version { get; set; }
            public string LicenseText { get; set; }
            public string License { get; set; }
            public string CompanyName { get; set; } = "";
            public List<License> Licenses { get; set; } = new List<License>();
            public List<Module> Modules { get; set; } = new List<Module>();
            public List<ELDANOR.Licenses.LicenseTypes> LicenseTypes { get; set; } = new List<ELDANOR.Licenses.LicenseTypes>();
        }
        /// <summary>
        /// One named license entry with its type. A null ExpiresOn is allowed by the type.
        /// </summary>
        public class License
        {
            public string Name { get; set; }
            public ELDANOR.Licenses.LicenseTypes LicenseType { get; set; }
            public DateTime? ExpiresOn { get; set; } // Can be null
        }
        /// <summary>
        /// Module entries carry their own expiry and an InActive flag, separate from the license
        /// list.
        /// </summary>
        public class Module
        {
            public string Name { get; set; }
            public DateTime? ExpiresOn { get; set; } // Can be null
            public bool InActive { get; set; }
        }
    }
    /// <summary>
    /// Marked Serializable. Runtime serialization needs every field type to be serializable, which
    /// is why LinkSetting carries the attribute too.
    /// </summary>
    [Serializable]
    public class LinkItem
    {
        public int Id { get; set; }
        /// <summary>
        /// Text properties default to "", so a new link never returns null for them.
        /// </summary>
        public string Description { get; set; } = "";
        public string LinkText { get; set; } = "";
        public string Url { get; set; } = "";
        public bool Sso { get; set; }
        public bool Written2WebFolder { get; set; }
        public bool Picture { get; set; }
        /// <summary>
        /// PictureId and SortOrder default to 0 until assigned.
        /// </summary>
        public int PictureId { get; set; }
        public string PicturePath { get; set; } = "";
        public int SortOrder { get; set; }
        /// <summary>
        /// Starts as an empty list, so settings can be added directly.
        /// </summary>
        public List<LinkSetting> LinkSettings { get; set; } = new List<LinkSetting>();
    }

    [Serializable]
    public class LinkSetting
    {
        public int Id { get; set; }
        public int SortOrder { get; set; }
    }
    /// <summary>
    /// News entry. Its two constructors leave unassigned members at their type defaults.
    /// </summary>
    public class NewsItem
    {
        
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public string Link { get; set; }
        public string LargePictureUrl { get; set; }
        public bool EldanorAppNews { get; set; }
        public DateTime PublishStartDateTime { get; set; }
        public DateTime? PublishEndDateTime { get; set; }
        /// <summary>
        /// Declaring the three-argument constructor removes the implicit parameterless one. This
        /// explicit empty constructor keeps `new NewsItem()` and object-initializer syntax working.
        /// </summary>
        public NewsItem() 
        { 
        }
        /// <summary>
        /// Sets only title, description and image URL. Id stays 0, EldanorAppNews false,
        /// PublishStartDateTime DateTime.MinValue and PublishEndDateTime null.
        /// </summary>
        public NewsItem(string title, string description, string imageUrl)
        {
            Title = title;
            Description = description;
            ImageUrl = imageUrl;
        }
    }
    /// <summary>
    /// DaysBack and RssFeedDownloadsId are stored as strings, so numeric use requires parsing by
    /// the caller.
    /// </summary>
    public class NewsSettings
    {
        public string FeedUrl { get; set; }
        public string Description { get; set; }
        public string DaysBack { get; set; }
        public string AccessToken { get; set; }
        public string RssFeedDownloadsId { get; set; }
    }
    /// <summary>
    /// Logged SMS record. The nullable DateTime fields stay null until set; WhenSubmitted is
    /// non-nullable and reads DateTime.MinValue if never assigned. Status and ModemType are plain
    /// ints with no meaning defined here.
    /// </summary>
    public class SmsLogItem
    {
        public string SMS_ID { get; set; }
        public string SendToUsername { get; set; }
        public string SendToDomain { get; set; }
        public string SendToPhone { get; set; }
        public string SendFromUsername { get; set; }
        public string SendFromDomain { get; set; }
        public string Message { get; set; }
        public DateTime WhenSubmitted { get; set; }
        public DateTime? WhenSent { get; set; }
        public int SendRetries { get; set; }
        public int Status { get; set; }
        public DateTime? SendStartTime { get; set; }
        public DateTime? SendEndTime { get; set; }
        public bool AllowAnswerBack { get; set; }
        public DateTime? WhenSentFromGateway { get; set; }
        public bool AutoGenerated { get; set; }
        public bool Confidential { get; set; }
        public int ModemType { get; set; }
    }
    /// <summary>
    /// WhenSet is text, not DateTime. AbsenceRegistrations starts null.
    /// </summary>
    public class TimetableBlock
    {
        public string TimeTableID { get; set; }
        public DateTime TimeTableBlockRealDate { get; set; }
        public int AdminServerID { get; set; }
        public string UserName { get; set; }
        public string WhenSet { get; set; }
        public List<Absence.AbsenceRegistration> AbsenceRegistrations { get; set; }
    }
    /// <summary>
    /// Serializable calendar entry implementing IEventItem. Most string members default to "" and
    /// the date members to DateTime.MinValue, so a new item has no null strings and its unset dates
    /// can be recognised by comparing with DateTime.MinValue.
    /// </summary>
    [Serializable]
    public class TimetableItem : IEventItem
    {
        /// <summary>
        /// New items read as en_GB until a language is assigned.
        /// </summary>
        public ELDANOR.Common.LanguageTypes LanguageID { get; set; } = ELDANOR.Common.LanguageTypes.en_GB;

        /// <summary>
        /// Color starts with the text "(No category)", not an empty string.
        /// </summary>
        public string Color { get; set; } = "(No category)";
        public string TimeTableDate { get; set; }
        public string TimeTableEndDate { get; set; }

        public DateTime TimeTableRealDate { get; set; } = DateTime.MinValue;
        public DateTime TimeTableRealEndDate { get; set; } = DateTime.MinValue;
        public DateTime TimeTableRealStartDateTime { get; set; } = DateTime.MinValue;
        public DateTime TimeTableRealEndDateTime { get; set; } = DateTime.MinValue;

        public DateTime WhenUpdated { get; set; } = DateTime.MinValue;
        /// <summary>
        /// Defaults to 3. The unit is not defined in this class.
        /// </summary>
        public int WhenUpdatedNotifyInterval { get; set; } = 3;
        public bool SetCategory { get; set; }
        public string StartTime { get; set; } = "";
        public string EndTime { get; set; } = "";
        public string Subject { get; set; } = "";
        /// <summary>
        /// NoSubject holds the fallback text "No subject"; it is separate from Subject, which
        /// starts empty.
        /// </summary>
        public string NoSubject { get; set; } = "No subject";
        public string Location { get; set; } = "";
        public string Teacher { get; set; } = "";
        public string Homework { get; set; } = "";
        public string Comment { get; set; } = "";
        /// <summary>
        /// Used to set the label type
        /// </summary>
        public string Label { get; set; } = "";
        public bool IsPrivate { get; set; } = false;
        public string BlockType { get; set; } = "";
        public string Room { get; set; } = "";
        public string EldanorHomework { get; set; } = "";
        public string EldanorComment { get; set; } = "";
        public string Body { get; set; } = "";
        public int FormatAndContent_ID { get; set; }
        public string LessonNumberStr { get; set; } = "";
        /// <summary>
        /// LessonNumber, AbsenceStatus and AbsenceTooLate start at -1 rather than 0. That lets
        /// "never assigned" be told apart from a real 0.
        /// </summary>
        public int LessonNumber { get; set; } = -1;
        public string Activity { get; set; } = "";
        public string ActivityDescription { get; set; } = "";
        public string ActivityShortDescription { get; set; } = "";
        public string ActivityType { get; set; } = "";
        public int AdminServerId { get; set; }
        public bool TimeTableBlocked { get; set; }
        public bool MultipleDayEvent { get; set; }
        public bool AllowAbsence { get; set; }
        public bool AllDayEvent { get; set; }
        public bool OtherActivity { get; set; }
        public bool ExamEvent { get; set; }
        public bool Censor { get; set; }
        public bool IsSelected { get; set; }
        public string TimetableId { get; set; } = "";
        public string AbsenceReason { get; set; } = "";
        public int AbsenceStatus { get; set; } = -1;
        public int AbsenceTooLate { get; set; } = -1;
        public bool Verified { get; set; }
        /// <summary>
        /// Participant, teacher, room, activity and course counts all start at 0.
        /// </summary>
        public int NumberOfParticipants { get; set; } = 0;
        public int NumberOfTeachers { get; set; } = 0;
        public int NumberOfRooms { get; set; } = 0;
        public int NumberOfActivities { get; set; } = 0;
        public int NumberOfCourses { get; set; } = 0;

        /// <summary>
        /// MemberwiseClone copies each field. Every member of this class is a value type, an enum
        /// or an immutable string, so changing a property on the copy does not affect the original.
        /// If a reference-type member such as a list were added, both copies would share it.
        /// </summary>
        public TimetableItem DeepCopy()
        {
            // Shallow copy
            return (TimetableItem)MemberwiseClone();
        }
    }
    /// <summary>
    /// Work hours are "HH:mm" strings, 08:00 to 15:00 by default. StartupView is the text
    /// "WeekView", and both scroll and time display default to true.
    /// </summary>
    public class TimetableSettings
    {
        public string StartWorkHour { get; set; } = "08:00";
        public string EndWorkHour { get; set; } = "15:00";
        public bool SaturdayOffHour { get; set; }
        public bool SundayOffHour { get; set; }
        public string StartupView { get; set; } = "WeekView";
        public bool ScrollToOnHour { get; set; } = true;
        public bool ShowTimeOnBlocks { get; set; } = true;

    }
    /// <summary>
    /// Activity membership with optional start and end; null means the date is not set.
    /// </summary>
    public class UserinfoCourse
    {
        public string Activity { get; set; }
        public string Description { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
    /// <summary>
    /// Identity and address strings default to "". Phone, mail, OtherInfo and
    /// InternshipCategoryCode have no initialiser and start null, so callers must handle both
    /// cases.
    /// </summary>
    public class UserInfoItem
    {
        public string Username { get; set; } = "";
        public string Domain { get; set; } = "";
        public string UniLogin { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string Address { get; set; } = "";
        public string Place { get; set; } = "";
        public string ZipCode { get; set; } = "";
        public string City { get; set; } = "";
        public string BirthDay { get; set; } = "";
        public string WorkPhoneNumber { get; set; }
        /// <summary>
        /// Business mobile phone number
        /// </summary>
        public string WorkMobilePhone { get; set; }
        public string WorkMail { get; set; }
        /// <summary>
        /// Private mobile phone number
        /// </summary>
        public string MobilePhone { get; set; }
        /// <summary>
        /// Private phone number
        /// </summary>
        public string PhoneNumber { get; set; }
        public string PrivateMobilePhone { get; set; }
        public string PrivateMail { get; set; }
        public string OtherInfo { get; set; }
        public DateTime? StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        public bool NeverReceiveSms { get; set; }

        /// <summary>
        /// UserType reads Unknown until assigned.
        /// </summary>
        public ELDANOR.Common.UserTypes UserType { get; set; } = ELDANOR.Common.UserTypes.Unknown;
        public string PictureUrl { get; set; } = "";
        public string PendingPictureUrl { get; set; } = "";
        public string ApprovedPictureUrl { get; set; } = "";
        public string PictureUrlSmall { get; set; } = "";
        public string PictureUrlMedium { get; set; } = "";
        public string PictureUrlLarge { get; set; } = "";
        /// <summary>
        /// PicturePrivacySetting is a plain int that defaults to 0.
        /// </summary>
        public int PicturePrivacySetting { get; set; }
        public string EmployeeDegree { get; set; } = "";
        public string DepartmentName { get; set; } = "";
        public string CardId { get; set; } = "";
        /// <summary>
        /// Used for having a default selected language in for example Overview.Portlet.
        /// </summary>
        public int LanguageId { get; set; }
        public string InternshipCategoryCode { get; set; }
        public string SchoolCommunityHomeRoomNumber { get; set; } = "";
        public DateTime? SchoolCommunityHomeStartDateTime { get; set; }
        public DateTime? SchoolCommunityHomeEndDateTime { get; set; }
        /// <summary>
        /// Non-nullable, so an unverified user reports DateTime.MinValue rather than null.
        /// </summary>
        public DateTime VerifiedDate { get; set; }

    }
    /// <summary>
    /// Per-field edit permissions. Only WorkMailAllowEdit defaults to true; every other flag starts
    /// false. The SMS length bounds all start at 0 until configured.
    /// </summary>
    public class UserInfoSettings
    {
        public bool WorkMailAllowEdit { get; set; } = true;
        public bool WorkPhoneAllowEdit { get; set; }
        public bool WorkMobilePhoneAllowEdit { get; set; }
        public bool PhoneNumberAllowEdit { get; set; }
        public bool PrivateMobilePhoneAllowEdit { get; set; }
        public bool PrivateMailAllowEdit { get; set; }
        public bool PicturePrivacySettingAllowEdit { get; set; }
        public bool NeverReceiveSmsAllowEdit { get; set; }
        public bool SmsAllowInternationalNumber { get; set; }
        public int SmsMinInternationalNumberLength { get; set; }
        public int SmsMaxInternationalNumberLength { get; set; }
        public int SmsMinNationalNumberLength { get; set; }
        public int SmsMaxNationalNumberLength { get; set; }
        public bool SelfieEnabled { get; set; }
    }

    /// <summary>
    /// Serializable extension of UserVariablesCore adding two DataTables and two absence lookups.
    /// None is initialised, so all four start null.
    /// </summary>
    [Serializable]
    public class UserVariables : UserVariablesCore
    {
        public System.Data.DataTable SchemaActive { get; set; }
        public System.Data.DataTable ShoppingCart { get; set; }
        /// <summary>
        /// Maps an int key to a string value. Duplicate keys are rejected by Dictionary.Add but
        /// overwritten through the indexer.
        /// </summary>
        public Dictionary<int, string> AllowedAbsenceUsers { get; set; }
        public List<string> AllowedAbsenceActivities { get; set; }
    }
    /// <summary>
    /// Value/text pair; both default to "" so neither is null on a new item.
    /// </summary>
    [Serializable]
    public class LstItem
    {
        public string Value { get; set; } = "";
        public string Text { get; set; } = "";
    }
    /// <summary>
    /// Serializable; PrimaryTemplate defaults to false and TemplateNumber to 0.
    /// </summary>
    [Serializable]
    public class Template
    {
        public int TemplateNumber { get; set; }
        public string AccessGroup { get; set; }
        public bool PrimaryTemplate { get; set; }
    }
    /// <summary>
    /// Serializable; Description defaults to "", while InstitutionNumber starts null.
    /// </summary>
    [Serializable]
    public class STILTemplate
    {
        public int TemplateNumber { get; set; }
        public string InstitutionNumber { get; set; }
        public int UNICAccountSettings_ID { get; set; }
        public string Description { get; set; } = "";
    }

}
