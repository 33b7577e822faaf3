/*
 * One SMS recipient: display name, login, contact details, activity, user type, and a
 * NeverReceiveSms flag.
 */
using ELDANOR.Common;

namespace ELDANOR.Data.Models.Sms
{
    public class SmsUserItem
    {
        public string DisplayName { get; set; }
        public string Login { get; set; }
        public string PrimaryTemplate { get; set; }
        public string MobilePhone { get; set; }
        public string Activity { get; set; }
        public string Email { get; set; }
        public UserTypes UserType { get; set; }
        public bool NeverReceiveSms { get; set; }
    }
}
