/*
 * Holds enums for the app plus two text helpers. The members of App's enums carry Description
 * attributes with display text. MenuType members also carry AllowedLicenseType lists, and some
 * carry AllowedUserTypes lists, declaring which licenses and user kinds each menu entry is tagged
 * for. GlobalELDANORVariables turns bare URLs in text into HTML anchor tags with a regular
 * expression, and maps LanguageTypes values to LanguageCodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;
using ELDANOR.Common.SMS;
using ELDANOR.EnumAttributes;

namespace ELDANOR.Common
{
    public class App
    {
        public enum GradesViewType
        {
            [System.ComponentModel.Description("Day")]
            Day = 1,
            [System.ComponentModel.Description("Course")]
            Course = 2,
            [System.ComponentModel.Description("Period")]
            Period = 3,
            [System.ComponentModel.Description("Type")]
            Type = 4,
            [System.ComponentModel.Description("Single line")]
            SingleLine = 5
        }

        public enum AbsencePage
        {
            [System.ComponentModel.Description("Graphs")]
            Graphs = 0,
            [System.ComponentModel.Description("Occurrences")]
            Occurrences = 1,
            [System.ComponentModel.Description("Courses")]
            Courses = 2,
            [System.ComponentModel.Description("Activities")]
            Activities = 3
        }

        /// <summary>
        /// The numbers are explicit and leave gaps (14 and 17 are unused), so a loop from 0 to the
        /// highest value would hit undefined values. Enum.GetValues returns only the defined
        /// members.
        /// </summary>
        public enum MenuType
        {
            /// <summary>
            /// Entries without an AllowedUserTypes attribute carry no user-type list, only a
            /// license list.
            /// </summary>
            [System.ComponentModel.Description("News")]
            [AllowedLicenseType(new Licenses.LicenseTypes[] { Licenses.LicenseTypes.App_Basic })]
            News = 0,
            [System.ComponentModel.Description("Grades")]
            [AllowedLicenseType(new Licenses.LicenseTypes[] { Licenses.LicenseTypes.App_Basic })]
            [AllowedUserTypes(new UserTypes[] { UserTypes.Student })]
            Grades = 1,
            [System.ComponentModel.Description("Timetable")]
            [AllowedLicenseType(new Licenses.LicenseTypes[] { Licenses.LicenseTypes.App_Basic })]
            Timetable = 2,
            [System.ComponentModel.Description("Homework")]
            [AllowedLicenseType(new Licenses.LicenseTypes[] { Licenses.LicenseTypes.App_Basic })]
            Homework = 3,
            [System.ComponentModel.Description("Absence Registration")]
            [AllowedLicenseType(new Licenses.LicenseTypes[] { Licenses.LicenseTypes.App_Absence })]
            [AllowedUserTypes(new UserTypes[] { UserTypes.Employee })]
            AbsenceRegistration = 4,
            [System.ComponentModel.Description("StudentCard")]
            [AllowedLicenseType(new Licenses.LicenseTypes[] { Licenses.LicenseTypes.Student_Card })]
            [AllowedUserTypes(new UserTypes[] { UserTypes.Student })]
            StudentCard = 5,

            /// <summary>
            /// EmployeeCard is tagged with the same Student_Card license as StudentCard. The two
            /// differ only in their user type.
            /// </summary>
            [System.ComponentModel.Description("EmployeeCard")]
            [AllowedLicenseType(new Licenses.LicenseTypes[] { Licenses.LicenseTypes.Student_Card })]
            [AllowedUserTypes(new UserTypes[] { UserTypes.Employee })]
            EmployeeCard = 6,

            /// <summary>
            /// All four parking license types are listed in a single array on this one entry.
            /// </summary>
            [System.ComponentModel.Description("Parking")]
            [AllowedLicenseType(new Licenses.LicenseTypes[] { Licenses.LicenseTypes.ParkZone, Licenses.LicenseTypes.APCOA, Licenses.LicenseTypes.CityParking, Licenses.LicenseTypes.QPark })]
            Parking = 7,
            [System.ComponentModel.Description("User Information")]
            [AllowedLicenseType(new Licenses.LicenseTypes[] { Licenses.LicenseTypes.UserInfo })]
            UserInformation = 8,
            [System.ComponentModel.Description("Absence User Statistic")]
            [AllowedLicenseType(new Licenses.LicenseTypes[] { Licenses.LicenseTypes.Absence })]
            [AllowedUserTypes(new UserTypes[] { UserTypes.Student })]
            AbsenceUserStatistic = 9,
            [System.ComponentModel.Description("Link Collection")]
            [AllowedLicenseType(new Licenses.LicenseTypes[] { Licenses.LicenseTypes.Links })]
            LinkCollection = 10,
            [System.ComponentModel.Description("Sms Send")]
            [AllowedLicenseType(new Licenses.LicenseTypes[] { Licenses.LicenseTypes.SMS_Web })]
            [AllowedUserTypes(new UserTypes[] { UserTypes.Employee })]
            SmsSend = 11,
            [System.ComponentModel.Description("Change Password")]
            [AllowedLicenseType(new Licenses.LicenseTypes[] { Licenses.LicenseTypes.Reset_Password })]
            ChangePassword = 12,
            [System.ComponentModel.Description("Report Absence")]
            [AllowedLicenseType(new Licenses.LicenseTypes[] { Licenses.LicenseTypes.Absence })]
            [AllowedUserTypes(new UserTypes[] { UserTypes.Student })]
            ReportAbsence = 13,
            [System.ComponentModel.Description("Sms Alert")]
            [AllowedLicenseType(new Licenses.LicenseTypes[] { Licenses.LicenseTypes.SMS_Alert })]
            [AllowedUserTypes(new UserTypes[] { UserTypes.Employee })]
            SmsAlert = 15,
            [System.ComponentModel.Description("Lending")]
            [AllowedLicenseType(new Licenses.LicenseTypes[] { Licenses.LicenseTypes.Boss })]
            Lending = 16,
            [System.ComponentModel.Description("QR Attendance")]
            [AllowedLicenseType(new Licenses.LicenseTypes[] { Licenses.LicenseTypes.Absence })]
            [AllowedUserTypes(new UserTypes[] { UserTypes.Student })]
            QrAttendance = 18,
            [System.ComponentModel.Description("Extended municipality access")]
            [AllowedLicenseType(new Licenses.LicenseTypes[] { Licenses.LicenseTypes.ExtendedMunicipalityAccess })]
            [AllowedUserTypes(new UserTypes[] { UserTypes.Student })]
            ExtendedMunicipalityAccess = 19,
        }

        public enum StudentCardViewType
        {
            [System.ComponentModel.Description("Default")]
            Default = 0,
            [System.ComponentModel.Description("Option 1")]
            Option1 = 1,
            [System.ComponentModel.Description("Option 2")]
            Option2 = 2
        }

    }

    public static class GlobalELDANORVariables
    {
        public const string FindURLs = @"((?>(((?<!>)http(s)?://)|((?<!>http(s)?://)www\.)|((?<!>)www\.))([\w+?\.\w+])+([a-zA-Z0-9\~\!\@\#\$\%\^\&amp;\*\(\)_\-\=\+\\\/\?\.\:\;\'\,]*)?)(?!</a>))(?=(?:(href=[^""]*""[^""]*"")*[^""]*)$)";

        public static string ConvertLinksToHref(string str)
        {
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(FindURLs, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            System.Text.RegularExpressions.MatchCollection matches = reg.Matches(str);
            int shift = 0;

            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                string url = match.Value;


                if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                    !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    url = "https://" + url;
                }

                string linkHtml = "<a href=\"" + url + "\" target=\"_blank\">" + match.Value + "</a>";

                str = str.Remove(shift + match.Index, match.Length);
                str = str.Insert(shift + match.Index, linkHtml);

                shift = shift + linkHtml.Length - match.Length;

            }
            return str;
        }

        /// <summary>
        /// Maps each listed language to a region-qualified code: en becomes en_US and no becomes
        /// nb_NO. Any value not listed falls back to en_US.
        /// </summary>
        public static LanguageCodes Convert_LanguageTypes_To_LanguageCodes(LanguageTypes LanguageType)
        {
            switch (LanguageType)
            {
                case LanguageTypes.da_DK:
                    return LanguageCodes.da_DK;
                case LanguageTypes.en:
                    return LanguageCodes.en_US;
                case LanguageTypes.no:
                    return LanguageCodes.nb_NO;
                case LanguageTypes.fo_FO:
                    return LanguageCodes.fo_FO;
                case LanguageTypes.kl_GL:
                    return LanguageCodes.kl_GL;
                case LanguageTypes.de_DE:
                    return LanguageCodes.de_DE;
                case LanguageTypes.en_AU:
                    return LanguageCodes.en_AU;
                default:
                    return LanguageCodes.en_US;
            }
        }
    }
}
