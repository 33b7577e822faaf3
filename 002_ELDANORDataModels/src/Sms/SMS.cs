/*
 * Maps one SMS message record to and from XML through XmlSerializer attributes. Private backing
 * fields hold the data, and public properties expose them, because XmlSerializer reads and writes
 * only public members. The default values and the Specified properties decide which elements are
 * left out of the output.
 */
using System;
using System.Xml.Serialization;

namespace ELDANOR.Data.Models.Sms
{
    /// <summary>
    /// The root element is named sms and has no namespace. IsNullable false means a null root is
    /// not written with xsi:nil.
    /// </summary>
    [XmlRoot(Namespace = "", ElementName = "sms", IsNullable = false)]
    [XmlType(AnonymousType = true)]
    public class SMS
    {
        /// <summary>
        /// The fields are plain storage with no validation. Each property passes values straight
        /// through.
        /// </summary>
        private string fromField;
        private string from_toaField;
        private string from_smscField;
        private Nullable<System.DateTime> sentField;
        private Nullable<System.DateTime> receivedField;
        private string subjectField;
        private int modemField;
        private string imsiField;
        private string reportField;
        private string alphabetField;
        private int lengthField;
        private string messageField;
        private int idField;
        private int statusField;
        private string dnsField;
        private string ipField;

        /// <summary>
        /// dns and ip carry no attributes, so they map to elements named exactly like the
        /// properties. A null string is left out when writing.
        /// </summary>
        public string dns
        {
            get
            {
                return this.dnsField;
            }
            set
            {
                this.dnsField = value;
            }
        }
        public string ip
        {
            get
            {
                return this.ipField;
            }
            set
            {
                this.ipField = value;
            }
        }
        /// <summary>
        /// DefaultValue(0) makes XmlSerializer skip id when it equals 0. A missing id element reads
        /// back as 0, so a value of 0 still round-trips unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        /// <summary>
        /// status has no DefaultValue, so a status of 0 is still written as an element, unlike id,
        /// modem and length.
        /// </summary>
        public int status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                this.statusField = value;
            }
        }
        public string from
        {
            get
            {
                return this.fromField;
            }
            set
            {
                this.fromField = value;
            }
        }

        public string from_toa
        {
            get
            {
                return this.from_toaField;
            }
            set
            {
                this.from_toaField = value;
            }
        }

        public string from_smsc
        {
            get
            {
                return this.from_smscField;
            }
            set
            {
                this.from_smscField = value;
            }
        }
        /// <summary>
        /// A nullable DateTime would otherwise be written with xsi:nil when empty. The matching
        /// sentSpecified property suppresses that.
        /// </summary>
        public Nullable<System.DateTime> sent
        {
            get
            {
                return this.sentField;
            }
            set
            {
                this.sentField = value;
            }
        }

        /// <summary>
        /// XmlSerializer looks for a bool named sentSpecified. When sent is null this returns
        /// false, and the sent element is omitted entirely. Having only a getter, it always follows
        /// sent itself.
        /// </summary>
        public bool sentSpecified
        {
            get
            {
                return this.sentField.HasValue;
            }
        }

        public Nullable<System.DateTime> received
        {
            get
            {
                return this.receivedField;
            }
            set
            {
                this.receivedField = value;
            }
        }

        /// <summary>
        /// The same rule applies to received: when received is null, no received element is
        /// emitted.
        /// </summary>
        public bool receivedSpecified
        {
            get
            {
                return this.receivedField.HasValue;
            }
        }
        public string subject
        {
            get
            {
                return this.subjectField;
            }
            set
            {
                this.subjectField = value;
            }
        }
        /// <summary>
        /// As with id, a modem value of 0 is omitted on write and comes back as 0 on read.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int modem
        {
            get
            {
                return this.modemField;
            }
            set
            {
                this.modemField = value;
            }
        }
        public string imsi
        {
            get
            {
                return this.imsiField;
            }
            set
            {
                this.imsiField = value;
            }
        }
        public string report
        {
            get
            {
                return this.reportField;
            }
            set
            {
                this.reportField = value;
            }
        }
        public string alphabet
        {
            get
            {
                return this.alphabetField;
            }
            set
            {
                this.alphabetField = value;
            }
        }
        /// <summary>
        /// length follows the same default rule. It is stored as given and is not computed from
        /// message.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int length
        {
            get
            {
                return this.lengthField;
            }
            set
            {
                this.lengthField = value;
            }
        }
        public string message
        {
            get
            {
                return this.messageField;
            }
            set
            {
                this.messageField = value;
            }
        }
    }
}
