/*
 * Holds the per-user state: identity, language, group memberships, feature rights and view
 * settings for modules such as absence, exams, parking and SMS. It is a Serializable property bag
 * that other code fills and reads. Nothing here computes values except the two protocol date
 * properties on AbsenceObject. The defaults matter: most flags start false and a few start true,
 * several IDs start at -1, and the arrays start null while most lists start empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELDANOR.Common;
using ELDANOR.Common.SSO;
using ELDANOR.Data.Models.Absence;
using ELDANOR.Data.Models.Exam;

namespace ELDANOR.Data.Models
{
    /// <summary>
    /// Serializable lets runtime serializers handle the class. Every member type stored in it,
    /// including the nested AbsenceObject, must also be serializable for that to succeed.
    /// </summary>
    [Serializable]
    public class UserVariablesCore
    {
        /// <summary>
        /// This starts at -1 rather than 0, so code checking whether a site was assigned must
        /// compare against -1.
        /// </summary>
        public int WebSiteID { get; set; } = -1;
        public long SLI_ID { get; set; }
        /// <summary>
        /// UserTypes has no initializer and is null until set. UserType is a separate string that
        /// defaults to empty, and nothing here keeps the two consistent.
        /// </summary>
        public List<UserTypes> UserTypes { get; set; }
        public string UserType { get; set; } = "";
        public LanguageTypes LanguageID { get; set; } = LanguageTypes.da_DK;

        public string UserName { get; set; } = "";

        /// <summary>
        /// Domain and DomainFromLogin are independent strings, and setting one leaves the other
        /// unchanged.
        /// </summary>
        public string Domain { get; set; } = "";

        /// <summary>
        /// Added so that we can show if the user is loged in or not.
        /// </summary>
        public string DomainFromLogin { get; set; } = "";

        /// <summary>
        /// Server name format:
        /// 
        /// http://{server-name-or-ip}/ELDANOR
        /// </summary>
        public string ServerURL { get; set; } = "";

        /// <summary>
        /// Denote domain admin, duplicated from Login
        /// Jeg kalder ELDANOR domain admin for global admin.. saa kunne globaladmin splittes i to.
        /// </summary>
        public bool DomainAdmin { get; set; } = false;

        public bool EnablePictures { get; set; } = false;

        public bool GradesFound { get; set; } = false;
        /// <summary>
        /// ShowITRule and AcceptedITRule are separate flags, both false by default, and neither is
        /// derived from the other.
        /// </summary>
        public bool ShowITRule { get; set; } = false;
        public bool AcceptedITRule { get; set; } = false;
        public bool KioskMode { get; set; } = false;
        public bool PhotoBoothMode { get; set; } = false;
        public string Kiosk_AllowPasswordChangeGroup { get; set; } = "";
        // Conditional password is OK or needs to be changed
        public bool CPPasswordOK { get; set; } = false;

        public bool AppSelfieAccessGroup { get; set; } = false;
        public bool AppNewsADGroup { get; set; } = false;
        public bool AppSchoolInfo { get; set; } = false;
        //If users have a group that has access to the sms log, they can do some filtering
        //if they dont' have that they only have access to see their own logins/logouts
        public bool SMSLogFullAccess { get; set; } = false;
        public bool SMSSendAccess { get; set; } = false;

        public bool DigitalPostAllowed { get; set; } = false;

        public bool AbsenceNewstats { get; set; } = false;
        public bool AbsenceAdminGroup { get; set; } = false;
        public bool AbsenceIgnoreSearchRestrictionsGroup { get; set; } = false;
        public bool AbsenceStatHeadmasterGroup { get; set; } = false;
        public bool AbsenceStatCounselorGroup { get; set; } = false;
        public bool AbsenceStatStandardGroup { get; set; } = false;
        public bool AbsenceStatTeacherGroup { get; set; } = false;
        public bool AbsenceRegisterGroup { get; set; } = false;
        public bool AbsenceAllowFutureRegistrationsGroup { get; set; } = false;
        public bool AbsenceAllowExcludeCourseForeverGroup { get; set; } = false;
        //Values are sent into xml http://localhost:59168/ELDANOR/AdminLogin.aspx and there is a switch on rights.

        //Values set up in Administratorsites menu 

        public bool ShowShoppingCart { get; set; } = false;
        /// <summary>
        /// The string and list forms of the search access groups are separate properties. Nothing
        /// here derives one from the other, so code updating one must update its partner.
        /// </summary>
        public string SearchAccessGroupsSQLActivities { get; set; } = "";
        public List<string> SearchAccessGroupsSQLActivitiesList { get; set; } = new List<string>();
        public string SearchAccessGroupsSQL { get; set; } = "";
        public List<Template> SearchAccessGroupsSQLList { get; set; } = new List<Template>();
        public List<Template> SearchAccessGroupsGUSQLList { get; set; } = new List<Template>();
        public List<Template> SearchAccessGroupsMUSQLList { get; set; } = new List<Template>();

        /// <summary>
        /// Arrays such as ADGroups, GroupFolderMembership, AL_Groups, CSP_Groups and
        /// DisableEnable_Groups have no initializer and start null, unlike the List members.
        /// Readers need a null check before iterating them.
        /// </summary>
        public string[] ADGroups { get; set; }
        public bool GroupFolders { get; set; } = false;
        public string[] GroupFolderMembership { get; set; }
        public string GroupFolderType { get; set; } = "";
        public bool UserinfoMailContactExists { get; set; } = false;
        public int UserinfoMailSetting { get; set; } = -1;
        public bool UserInfoSelfieEnabled { get; set; } = false;
        public bool UserInfoAppSelfieEnabled { get; set; } = false;

        public string FullNameDisplay { get; set; } = "";
        public string FirstNameDisplay { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";

        //New values should be added at the bottom before the settings end.

        #region New 12.03.2009
        public bool Subscription_ShowNews { get; set; } = false;
        public bool Subscription_SendNews { get; set; } = false;
        public bool Subscription_ShowTimeTable { get; set; } = false;
        public bool Subscription_ShowTimeTableChanges { get; set; } = false;
        public bool Subscription_ShowGrades { get; set; } = false;

        #endregion

        #region AL (Admin login) populated.
        public string[] AL_Groups { get; set; }
        #endregion
        #region CSPF (ChooseStudentFields)
        #region Personal information (ID="PersonalInfoPanel")
        public bool ShowCPR { get; set; } = false;
        public bool ShowMobilephoneStudent { get; set; } = false;
        public bool ShowMobilephoneEmployee { get; set; } = false;

        public bool ShowWorkphoneEmployee { get; set; } = false;
        public bool ShowWorkmobilephoneEmployee { get; set; } = false;

        public bool ShowSamAccountName { get; set; } = false;
        public bool ShowUPN { get; set; } = false;
        public bool ShowUniLoginStudents { get; set; } = false;
        public bool ShowUniLoginEmployees { get; set; } = false;
        #endregion
        #region Timetable (ID="TimetableInfoPanel")
        public bool ShowBirthdayStudents { get; set; } = false;
        public bool ShowBirthdayEmployees { get; set; } = false;
        #endregion

        public bool ShowEmployeeSSN { get; set; } = false;
        public bool ShowStudentPictures { get; set; } = false;

        public bool ShowEmployeePictures { get; set; } = false;
        #endregion

        #region CSP populated
        public string[] CSP_Groups { get; set; }
        #endregion
        #region CSP DB fields
        public bool CSP_AllowSMS { get; set; } = false;
        public bool CSP_ResetForGroups { get; set; } = false;
        public bool CSP_ShowSamAccountName { get; set; } = false;
        public bool CSP_ShowUPN { get; set; } = false;
        public bool CSP_ShowChangePasswordAtNextLogon { get; set; } = false;
        public bool CSP_ForceChangePasswordAtNextLogon { get; set; } = false;
        /// <summary>
        /// The array, list and SQL string forms of these groups are three independent properties,
        /// and none is derived from another.
        /// </summary>
        public string[] CSP_GroupsFor { get; set; }
        public List<Template> CSP_GroupsForList { get; set; } = new List<Template>();
        public string CSP_GroupsForSQLStr { get; set; } = "";
        /// <summary>
        /// CSP_MaxUsers defaults to 0. No limit is enforced here, so how 0 is treated is up to the
        /// code that reads it.
        /// </summary>
        public int CSP_MaxUsers { get; set; } = 0;
        #endregion

        #region DisableEnable populated
        public string[] DisableEnable_Groups { get; set; }
        #endregion
        #region DisableEnable DB fields
        public bool DisableEnable_ShowSamAccountName { get; set; } = false;
        public bool DisableEnable_ShowUPN { get; set; } = false;
        public string[] DisableEnable_GroupsFor { get; set; }
        public List<Template> DisableEnable_GroupsForList { get; set; } = new List<Template>();
        public string DisableEnable_GroupsForSQLStr { get; set; } = "";
        #endregion

        #region STIL
        #region STiL populated.
        /// <summary>
        /// STIL_Groups starts explicitly null, as do Internet_Block_Groups and the exam printer,
        /// home drive and shared folder lists. ExamEditorGroups, by contrast, starts as an empty
        /// list.
        /// </summary>
        public List<STILTemplate> STIL_Groups { get; set; } = null;
        #endregion
        #region DB Fields
        public bool HasConsentQuestions { get; set; } = false;
        #endregion
        #endregion STIL
        #region Internet_Block
        public string[] Internet_Block_Groups { get; set; } = null;
        #endregion

        #region Exam
        public bool Powersave { get; set; } = false;
        public List<LstItem> ExamPrinters { get; set; } = null;
        public List<LstItem> ExamHomeDrives { get; set; } = null;
        public List<LstItem> ExamSharedFolders { get; set; } = null;
        public bool IsAtExam { get; set; } = false;
        public List<ExamEditorGroup> ExamEditorGroups { get; set; } = new List<ExamEditorGroup>();
        /// <summary>
        /// ExamsID starts at -1 while IsAtExam starts false, and the two are set separately.
        /// </summary>
        public int ExamsID { get; set; } = -1;
        #endregion
        #region General_New_Functions
        public bool Office365SharePoint { get; set; } = false;
        public bool Office365OneNoteNoteBook { get; set; } = false;
        public bool GoogleDrive { get; set; } = false;

        #endregion
        #region Parking2015
        public bool HasParking { get; set; } = false;
        /// <summary>
        /// NumberOfParkingLicenses starts at 0 and is independent of HasParking. Nothing here ties
        /// the count to the flag.
        /// </summary>
        public int NumberOfParkingLicenses { get; set; } = 0;

        #endregion
        #region Links
        public List<LinkItem> Links { get; set; } = new List<LinkItem>();
        #endregion

        #region Welcome
        public int WelcomeSettings_ID { get; set; } = -1;
        public bool GlobalAdmin { get; set; } = false;
        public bool WelcomeAdmin { get; set; } = false;
        /// <summary>
        /// WelcomeAccepted defaults to true even though WelcomeAccepted_IDs starts empty, because
        /// the flag is not derived from the list. WelcomeSettings_ID starts at -1.
        /// </summary>
        public List<int> WelcomeAccepted_IDs { get; set; } = new List<int>();
        public bool WelcomeAccepted { get; set; } = true;
        #endregion
        #region ConsentDialog
        public bool ConsentAdmin { get; set; } = false;
        public bool ConsentViewAll { get; set; } = false;
        #endregion

        #region SMSCSV
        public bool SmsCsvAdmin { get; set; } = false;
        public bool ShowSmsCsvOnFrontend { get; set; } = false;
        #endregion
        #region LinkCollection
        public bool LinkCollectionAdmin { get; set; } = false;
        #endregion

        #region AbsenceStudentInfo
        public bool AbsenceStudentInfo_OnlyActiveCoursePeriod { get; set; } = false;
        #endregion
        #region AbsencePanel
        public bool AbsencePanelStudentsAllAbsence_OnlyActiveCoursePeriod { get; set; } = false;
        public bool AbsencePanelContactStudents_OnlyActiveCoursePeriod { get; set; } = false;
        public bool AbsencePanelStudents_ShowOnlyCurrentStudents { get; set; } = false;
        #endregion
        #region AbsenceCockPit
        public bool AbsenceCockPit_ShowActiveStudentsOnly { get; set; } = false;
        public bool AbsenceCockPit_ShowCurrentEducationOnly { get; set; } = false;
        /// <summary>
        /// Both cockpit dates default to DateTime.MinValue, so an unset range has its start equal
        /// to its end. Code that uses them as bounds needs to check for MinValue first.
        /// </summary>
        public DateTime AbsenceCockPit_StartDate { get; set; } = DateTime.MinValue;
        public DateTime AbsenceCockPit_EndDate { get; set; } = DateTime.MinValue;
        public string AbsenceCockPit_SearchObject { get; set; } = "";
        public string AbsenceCockPit_SearchScope { get; set; } = "";
        #endregion

        #region EmployeeSick
        public bool EmployeeSick { get; set; } = false;
        public bool EmployeeSick_Admin { get; set; } = false;
        public bool EmployeeSick_Statistics_Group { get; set; } = false;
        #endregion

        #region Microsoft O365

        public bool AppointmentsRenew { get; set; } = false;
        /// <summary>
        /// This array is separate from Absence.Appointments. Both start null, and assigning one
        /// does not fill the other.
        /// </summary>
        public TimetableItem[] Appointments { get; set; }

        #endregion

        #region Sms

        //smsSendCopy default value is true when user sent an sms and form is not sent back
        public bool smsSendCopyChecked { get; set; } = true;

        //smsAllowReply default value is true when user sent an sms and form is not sent back
        public bool smsAllowReplyChecked { get; set; } = true;

        #endregion

        /// <summary>
        /// Groups the absence settings and view choices in one nested object. It is also
        /// Serializable, so it can travel with the outer class.
        /// </summary>
        [Serializable]
        public class AbsenceObject
        {
            /// <summary>
            /// AbsenceLessonLength defaults to 45 and has no range check. The other counts in this
            /// class start at 0.
            /// </summary>
            public int AbsenceLessonLength { get; set; } = 45;
            //Panel changes
            public int Protocol_Daysback { get; set; }
            public int Protocol_Daysforward { get; set; }
            public List<int> AbsenceSettingsIds { get; set; } = new List<int>();

            //From extended data
            public ObjectTypes selectedType { get; set; }
            public bool AbsenceShowPicts { get; set; }
            public bool AbsenceUseAllDay { get; set; }

            //Settings
            public bool AllowEmployeesToChangeAbsenceStatus { get; set; } = true;
            public TimetableItem[] Appointments { get; set; }

            public CalculationView AbsenceDefaultCalculationView { get; set; }

            public double WatermarkLevel { get; set; }
            public bool AllowStudentsReason { get; set; }

            /// <summary>
            /// This is recomputed on every read as the local current date at midnight minus
            /// Protocol_Daysback days. For example, on the 10th with Daysback 7 it returns the 3rd
            /// at 00:00. A negative Daysback moves the date forward, two reads across midnight can
            /// differ, and a result before DateTime.MinValue throws ArgumentOutOfRangeException.
            /// </summary>
            public DateTime Protocol_MinDate
            {
                get
                {
                    DateTime dt = DateTime.Now;
                    return dt.Date.AddDays(-Protocol_Daysback);
                }
            }
            /// <summary>
            /// The same rule applies forward: on the 10th with Daysforward 5 it returns the 15th at
            /// 00:00. A result past DateTime.MaxValue throws.
            /// </summary>
            public DateTime Protocol_MaxDate
            {
                get
                {
                    DateTime dt = DateTime.Now;
                    return dt.Date.AddDays(Protocol_Daysforward);
                }
            }
            /// <summary>
            /// These day counts and cutoff fields start at 0 and false. No range check is made
            /// here, so a CutoffDayOfMonth outside 1 to 31 is stored as given.
            /// </summary>
            public int StudentReasonDaysBack { get; set; }
            public int DaysBack { get; set; }
            public int CutoffDayOfMonth { get; set; }
            public bool UseCutoffDay { get; set; }
        }

        /// <summary>
        /// Absence starts as a fresh AbsenceObject, so it is non-null unless code assigns null.
        /// </summary>
        public AbsenceObject Absence { get; set; } = new AbsenceObject();

        // MaxDaysBack is currently used only to limit the absence trend.
        public int MaxDaysBack { get; set; } = 90;

        #region AppointmentsRenew

        /// <summary>
        /// AppointmentsPostBackRenew defaults to true while AppointmentsRenew defaults to false,
        /// and the two are set independently.
        /// </summary>
        public bool AppointmentsPostBackRenew { get; set; } = true;

        #endregion
        #region GUI
        /// <summary>
        /// GU_Groups and MU_Groups start as empty lists. They are separate from the GU and MU
        /// template lists used for search access.
        /// </summary>
        public List<LstItem> GU_Groups { get; set; } = new List<LstItem>();
        public List<LstItem> MU_Groups { get; set; } = new List<LstItem>();


        #endregion

        #region employeSickToken

        public bool AnonymousWebTimeTable { get; set; } = false;

        #endregion

        #region Secret Adress

        public bool SecretAdress { get; set; } = false;
        #endregion


        /// <summary>
        /// FoundInUMSDB defaults to true, so a user counts as found until code sets it to false.
        /// </summary>
        public bool FoundInUMSDB { get; set; } = true;

        /// <summary>
        /// ProfilePicture, SMSAlarmCustomNumber and SMSAlarmCustomMessage have no initializer and
        /// start null, unlike the empty-string defaults used for most strings here.
        /// </summary>
        public string ProfilePicture { get; set; }

        public bool StudentLevelAbsenceConfirmation { get; set; } = false;

        public string SMSAlarmCustomNumber { get; set; }
        public string SMSAlarmCustomMessage { get; set; }

        /// <summary>
        /// ExternalLoginID and ExternalID are separate strings, both empty by default.
        /// </summary>
        public string ExternalLoginID { get; set; } = "";

        public string ExternalID { get; set; } = "";

        public bool ShowPrivateMail { get; set; } = false;
        public bool ShowPrivatePhone { get; set; } = false;
        public bool ShowPrivateMobilePhone { get; set; } = false;
        public bool ShowWorkPhone { get; set; } = false;
        public bool ShowWorkMobilePhone { get; set; } = false;
        public bool ShowAllowNeverReceiveSMS { get; set; } = false;
        public bool ShowPicturePrivacySetting { get; set; } = false;
        
        /// <summary>
        /// For the student to have the options of never receiving sms alarm a setting will contain entries
        /// Telling users they might not get sms alarm and if they are sure and thus now wishing to get them
        /// this toggles the field not_receivesmsalarm in sli.
        /// </summary>
        public bool SMSAllowUsers2DenySMS { get; set; } = true;

        /// <summary>
        /// Empty if not found/signed in
        /// </summary>
        public LoginType LoginFrom { get; set; }

        /// <summary>
        /// Empty if not found/signed in
        /// </summary>
        public LoginProvider LoginProvider { get; set; }

        /// <summary>
        /// KioskSSNClearText defaults to true, one of the few flags in this class that start on.
        /// </summary>
        public bool KioskSSNClearText { get; set; } = true;

        #region SMS Alert, SMS Alerts
        public List<LstItem> SMSAlertLocations { get; set; } = new List<LstItem>();
        #endregion


    }
}
