/*
 * One logged SMS alert: the sender's username, the submission time and the message text.
 */
using System;

namespace ELDANOR.Data.Models.Sms.Alert
{
    public class SmsAlertLogItem
    {
        public string SendFromUsername { get; set; }
        public DateTime WhenSubmitted { get; set; }
        public string Message { get; set; }
    }
}
