/*
 * Mail provider choice, Other 0 or Office365 1, with display labels.
 */
using System.ComponentModel;

namespace ELDANOR.Common
{
    public enum MailProvider
    {
        [Description("Other")]
        Other = 0,
        [Description("Office 365")]
        Office365 = 1
    }
}
