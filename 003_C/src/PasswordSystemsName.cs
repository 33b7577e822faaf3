/*
 * Password systems with labels. Values skip: ActiveDirectory is 1, LiveAtEdu 3 and Lectio 5, then
 * 6 to 8.
 */
using System.ComponentModel;

namespace ELDANOR.Common
{
    public enum PasswordSystemsName
    {
        [Description("")]
        None,

        [Description("Active Directory")]
        ActiveDirectory,

        /// <summary>
        /// LiveAtEdu shares the label "Office 365" with Office365 (8), so a label-to-member lookup
        /// cannot tell them apart.
        /// </summary>
        [Description("Office 365")]
        LiveAtEdu = 3,

        [Description("Lectio")]
        Lectio = 5,

        [Description("Google Apps")]
        GoogleApps,

        [Description("ELDANOR Server")]
        ELDANORServers,

        [Description("Office 365")]
        Office365
    }
}
