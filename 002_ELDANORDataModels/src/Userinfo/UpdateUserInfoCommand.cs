/*
 * Contact fields a user may update. The strings start null, and NeverReceiveSms and
 * PicturePrivacySetting are nullable, so null can stand for a value that was not supplied.
 */
namespace ELDANOR.Data.Models.Userinfo
{
    public class UpdateUserInfoCommand
    {
        public string MobilePhone { get; set; }
        public string PrivateMail { get; set; }
        public string WorkMail { get; set; }
        public string WorkPhoneNumber { get; set; }
        public string PhoneNumber { get; set; }
        public string PrivateMobilePhone { get; set; }
        public string WorkMobilePhone { get; set; }

        public string OtherInfo { get; set; }
        
        public bool? NeverReceiveSms { get; set; }
        public int? PicturePrivacySetting { get; set; }
    }
}
