using AttendanceStatistics.Web.Managers;
using ELDANOR.Common.Absence;

namespace AttendanceStatistics.Web.Extensions
{
    public static class AbsenceSettingsExtension
    {
        public static string GetTitleForStatus(StateManager State, AbsenceCodes status)
        {   
            return status switch
            {
                AbsenceCodes.Present => State.SiteSettings.languageSettings.PresentLabel,
                AbsenceCodes.Late => State.SiteSettings.languageSettings.LateLabel,
                AbsenceCodes.Legal => State.SiteSettings.languageSettings.LegalLabel,
                AbsenceCodes.Illegal => State.SiteSettings.languageSettings.IllegalLabel,
                _ => "",
            };
        }
        
        public static string GetColorForStatus(StateManager State, AbsenceCodes status)
        {
            return status switch
            {
                AbsenceCodes.Present => State.SiteSettings.absSettings.AbsenceColorPresent,
                AbsenceCodes.Late => State.SiteSettings.absSettings.AbsenceColorLate,
                AbsenceCodes.Legal => State.SiteSettings.absSettings.AbsenceColorLegal,
                AbsenceCodes.Illegal => State.SiteSettings.absSettings.AbsenceColorIllegal,
                _ => "",
            };
        }
        
        public static string GetLabelForStatus(StateManager State, AbsenceCodes status)
        {
            return status switch
            {
                AbsenceCodes.Present => State.SiteSettings.languageSettings.PresentLabel.Substring(0,1).ToUpper(),
                AbsenceCodes.Late => State.SiteSettings.languageSettings.LateLabel.Substring(0,1).ToUpper(),
                AbsenceCodes.Legal => State.SiteSettings.languageSettings.LegalLabel.Substring(0,1).ToUpper(),
                AbsenceCodes.Illegal => State.SiteSettings.languageSettings.IllegalLabel.Substring(0,1).ToUpper(),
                _ => "",
            };
        }
    }
}
