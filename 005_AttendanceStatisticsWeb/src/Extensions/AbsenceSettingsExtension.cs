/*
 * Maps absence codes to the site's configured presentation values, read from the state's
 * SiteSettings. It gives a full title from the language settings, a color from the absence
 * settings, and a one-letter uppercase label built from the title. Each method returns an empty
 * string for codes other than the four it handles.
 */
using AttendanceStatistics.Web.Managers;
using ELDANOR.Common.Absence;

namespace AttendanceStatistics.Web.Extensions
{
    public static class AbsenceSettingsExtension
    {
        public static string GetTitleForStatus(this StateManager State, AbsenceCodes status)
        {   
            return status switch
            {
                AbsenceCodes.Attended => State.SiteSettings.languageSettings.PresentLabel,
                AbsenceCodes.TooLate => State.SiteSettings.languageSettings.LateLabel,
                AbsenceCodes.ApprovedAbsence => State.SiteSettings.languageSettings.LegalLabel,
                AbsenceCodes.IllegalAbsence => State.SiteSettings.languageSettings.IllegalLabel,
                _ => "",
            };
        }
        
        /// <summary>
        /// The color is returned as the stored setting string, with no parsing or checking of its
        /// format.
        /// </summary>
        public static string GetColorForStatus(this StateManager State, AbsenceCodes status)
        {
            return status switch
            {
                AbsenceCodes.Attended => State.SiteSettings.absSettings.AbsenceColorPresent,
                AbsenceCodes.TooLate => State.SiteSettings.absSettings.AbsenceColorLate,
                AbsenceCodes.ApprovedAbsence => State.SiteSettings.absSettings.AbsenceColorLegal,
                AbsenceCodes.IllegalAbsence => State.SiteSettings.absSettings.AbsenceColorIllegal,
                _ => "",
            };
        }
        
        /// <summary>
        /// Takes the same language-settings label as GetTitleForStatus and keeps only its first
        /// character, uppercased, so a label "late" gives "L".
        /// </summary>
        public static string GetLabelForStatus(this StateManager State, AbsenceCodes status)
        {
            return status switch
            {
                AbsenceCodes.Attended => State.SiteSettings.languageSettings.PresentLabel.Substring(0,1).ToUpper(),
                AbsenceCodes.TooLate => State.SiteSettings.languageSettings.LateLabel.Substring(0,1).ToUpper(),
                AbsenceCodes.ApprovedAbsence => State.SiteSettings.languageSettings.LegalLabel.Substring(0,1).ToUpper(),
                AbsenceCodes.IllegalAbsence => State.SiteSettings.languageSettings.IllegalLabel.Substring(0,1).ToUpper(),
                _ => "",
            };
        }
    }
}
