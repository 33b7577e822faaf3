/*
 * Bundles the settings the app receives: menu order, barcode format, licences, version strings,
 * call-in-sick settings, user variables, privacy policy link and push settings.
 */
using System.Collections.Generic;

using ELDANOR.Data.Models.Absence;

namespace ELDANOR.Data.Models.App
{
    public class AppSettings
    {
        public List<Common.App.MenuType> AppMenuListOrder { get; set; }
        /// <summary>
        /// Defaults to 2 when not set. Every other member here starts null.
        /// </summary>
        public int BarcodeFormat { get; set; } = 2;
        public List<int> Licenses { get; set; }
        public string EldanorDataVersion { get; set; }
        public string EldanorVersion { get; set; }
        public string DatabaseVersion { get; set; }

        public AbsenceCallInSickSettings AbsenceCallInSickSettings { get; set; }

        public UserVariablesApp UserVariables { get; set; }

        public string PrivacyPolicyUrl { get; set; }

        public AppPushSettings PushSettings { get; set; }
    }
}
