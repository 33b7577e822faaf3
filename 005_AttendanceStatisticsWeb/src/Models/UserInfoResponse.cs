/*
 * Shapes the user info payload: site settings with license and display switches, labels for the
 * attendance categories, absence settings, user variables, access level and user image.
 * StateManager keeps one instance of it in SiteSettings.
 */
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Models
{
    public class UserInfoResponse
    {
        public Settings webSiteSettings { get; set; }
        public AbsenceLanguageSettings languageSettings { get; set; }  
        public AbsenceSettings absSettings { get; set; }
        public ELDANOR.Data.Models.UserVariables userVariables { get; set; }
        public ELDANOR.Common.Absence.AccessLevel accessLevel { get; set; }
        public string userImage { get; set; }
    }

    public class Settings
    {
        /// <summary>
        /// License flags that are kept as plain booleans; no check against them happens in this
        /// type.
        /// </summary>
        public bool AbsenceLicense { get; set; }
        public bool SMSLicense { get; set; }
        public bool ExtendedMunicipalityAccess { get; set; }
        public bool ValidSMSSettings { get; set; }
        public bool allowUCS2 { get; set; }
        public string LogoFileName { get; set; }

        /// <summary>
        /// Switches for showing weekends and for showing each absence kind: legal, illegal and
        /// late.
        /// </summary>
        public bool AbsenceShowWeekends { get; set; }
        public bool Absence_ShowLegal { get; set; }
        public bool Absence_ShowIllegal { get; set; }
        public bool Absence_ShowLate { get; set; }
    }

    public class AbsenceLanguageSettings
    {
        /// <summary>
        /// Display texts for the four attendance categories, which replace fixed wording wherever
        /// they are read.
        /// </summary>
        public string PresentLabel { get; set; }
        public string LateLabel { get; set; }
        public string LegalLabel { get; set; }
        public string IllegalLabel { get; set; }
    }
}
