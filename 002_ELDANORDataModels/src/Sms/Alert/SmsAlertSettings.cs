/*
 * Whether custom alert text is allowed, plus the template items. The template list starts null.
 */
using System.Collections.Generic;

namespace ELDANOR.Data.Models.Sms.Alert
{
    public class SmsAlertSettings
    {
        public bool AllowCustomTextInSmsAlert { get; set; }
        public List<SmsAlertTemplateItem> SmsAlertTemplateItems { get; set; }
    }
}
