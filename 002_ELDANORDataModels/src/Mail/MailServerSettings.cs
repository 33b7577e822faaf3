/*
 * Holds mail server connection settings, with strings defaulting to empty, the port to 25 and SSL
 * off.
 */
namespace ELDANOR.Data.Models.Mail
{
    public class MailServerSettings
    {
        public string Description { get; set; } = "";

        public string MailServer { get; set; } = "";
        public string Domain { get; set; } = "";
        public string DomainUser { get; set; } = "";
        public string DomainPassword { get; set; } = "";
        /// <summary>
        /// Joins the domain and user with a backslash, so Domain "CORP" and DomainUser "svc" give
        /// CORP\svc.
        /// </summary>
        public string DomainAndUser
        {
            get { return Domain + "\\" + DomainUser; }
        }
        public int PortNumber { get; set; } = 25;

        public bool UseSSL { get; set; } = false;
    }
}
