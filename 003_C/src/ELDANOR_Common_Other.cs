/*
 * Plain data holders: an XML-serializable error record, a process record, and domain and mail
 * account settings. Each domain account points to one mail account. String properties default to
 * empty, so unset values read as "" rather than null.
 */
using System.Xml.Serialization;

namespace ELDANOR.Common
{
    /// <summary>
    /// XmlRoot names the XML element "Error". IsNullable lets the serializer write a null instance
    /// as a nil element.
    /// </summary>
    [XmlRoot("Error", IsNullable = true)]
    public class AppCodeError
    {
        public int ErrorNumber { get; set; }

        public string ErrorText { get; set; } = "";

        //parameter less constructor for serialization
        private AppCodeError()
        {

        }
        /// <summary>
        /// ErrorText becomes an empty string when the second argument is omitted.
        /// </summary>
        public AppCodeError(int _ErrorNumber, string _ErrorText = "")
        {
            ErrorNumber = _ErrorNumber;
            ErrorText = _ErrorText;
        }
    }

    public class ProcessInstance
    {
        public int ID;
        public int PID;
        public ELDANORPrograms ELDANORProgram;
    }

    public class DomainAccount
    {
        public int ID { get; set; }

        public string Description { get; set; } = "";

        public string Username { get; set; } = "";

        public string Password { get; set; } = "";

        public string Domain { get; set; } = "";

        public string DisplayNameOnWeb { get; set; } = "";

        public bool ShowOnWeb { get; set; }

        public MailAccount MailAccount { get; set; }
    }

    public class MailAccount
    {
        public int ID { get; set; }
        public string Description { get; set; } = "";

        public string MailAccountFrom { get; set; } = "";

        public string MailAccountTo { get; set; } = "";

        public string MailServer { get; set; } = "";

        public string MailServerUserName { get; set; } = "";

        public string MailServerPassword { get; set; } = "";

        public bool UseSSL { get; set; }
        public bool UseGraph { get; set; }
        /// <summary>
        /// PortNumber starts at 25. UseSSL is a separate flag, so turning it on does not change the
        /// port.
        /// </summary>
        public int PortNumber { get; set; } = 25;

        public MailProvider MailProvider { get; set; }
    }

}
