/*
 * Holds public client settings: a forced language and culture, version strings, translations,
 * theme, login source and which login methods are enabled.
 */
using ELDANOR.Common.SSO;
using ELDANOR.Data.Models.Localization;

namespace ELDANOR.Data.Models.App
{
    public class PublicSettings
    {
        public int ForceLanguage { get; set; }

        public string ForceLanguageCulture { get; set; }

        public string EldanorDataVersion { get; set; }
        public string EldanorFrontendVersion { get; set; }
        public string DatabaseVersion { get; set; }
        public Translation[] Translations { get; set; }
        public AppTheme Theme { get; set; }

        public Common.LoginType UseLoginFrom { get; set; }
        public bool Scrive_dkMitID { get; set; }
        public bool Scrive_dkMitIDErhverv { get; set; }
        public bool RestrictDKMitIDLoginToPwdChange { get; set; }
        public bool LoginWithAD { get; set; }
        public bool LoginWithAzureAD { get; set; }
        /// <summary>
        /// AllowUCS2 starts true. Every other bool here starts false, and ForceLanguage starts at
        /// 0.
        /// </summary>
        public bool AllowUCS2 { get; set; } = true;
    }
}
