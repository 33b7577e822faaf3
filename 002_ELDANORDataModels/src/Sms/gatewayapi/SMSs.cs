namespace ELDANOR.Data.Models.Sms.gatewayapi
{
    //Source https://app.swaggerhub.com/apis-docs/GatewayAPI/gateway-rest-api/v2
    public class SMSs
    {
        public long[] ids { get; set; }
        public Usage usage { get; set; }
    }

    public class Usage
    {
        public Countries countries { get; set; }
        public string currency { get; set; }
        public float total_cost { get; set; }
    }

    public class Countries
    {
        /// <summary>
        /// Only one country key, DK, is represented.
        /// </summary>
        public int DK { get; set; }
    }

    /// <summary>
    /// Three classes named SMS exist across these namespaces, so importing two of them at once
    /// makes SMS ambiguous.
    /// </summary>
    public class SMS
    {
        public bool? anonymized { get; set; }
        public string callback_url { get; set; }
        /// <summary>
        /// The leading underscore is needed because class is a C# keyword.
        /// </summary>
        public string _class { get; set; }
        public string destaddr { get; set; }
        public string encoding { get; set; }
        /// <summary>
        /// Nullable, so an id left unset is kept apart from 0.
        /// </summary>
        public long? id { get; set; }
        public string label { get; set; }
        public string message { get; set; }
        public string payload { get; set; }
        public string priority { get; set; }
        public Recipient[] recipients { get; set; }
        public string sender { get; set; }
        /// <summary>
        /// Nullable, so null means no send time was supplied.
        /// </summary>
        public long? sendtime { get; set; }
        public string[] tags { get; set; }
        public string udh { get; set; }
        public string userref { get; set; }
        public long? validity_period { get; set; }
    }

    public class Recipient
    {
        public string actual_sender { get; set; }
        public string country { get; set; }
        public long? csms { get; set; }
        /*
        0 No error
        51-55 Too large SMS
        65-71,75-79 Network error
        81 SMS is expired
        82 SMS deleted with command line tool
        85 Quota reached error
        87 Number is blacklisted
        9x Service errors
        Us are retrying any K (known) or R (retry) error - including errors 9x with a growing delay for 48 hours.
        You are billed for non-0 and non-K errors. All errors can be found in our Callback documentation
        61 = Network not provisioned
        73 = Rejected by operator
        expired = SMS expired

        http://support.gatewayapi.com/hc/en-us/articles/205123205-Error-Codes#diverr

        You are billed by success equal true

        */
        public string dsnerror { get; set; }
        /// <summary>
        /// Kept as text because the listed error values include non-numeric ones such as expired.
        /// </summary>
        public string dsnerrorcode { get; set; }
        public string dsnstatus { get; set; }
        public float? dsntime { get; set; }
        /// <summary>
        /// mcc and mnc are nullable, so absent values stay null.
        /// </summary>
        public long? mcc { get; set; }
        public long? mnc { get; set; }
        /*There is some latency between SMS being sent, delivered and a callback being posted with the result*/
        public string msisdn { get; set; }
        /*Different operators handle sent date differently. See link on success on delivery api https://devel.gatewayapi.com/reference/out-sms-rest-v2/*/
        public float? senttime { get; set; }
        public string[] tagvalues { get; set; }
    }

    public class Error
    {
        public string code { get; set; }
        public string incident_uuid { get; set; }
        public string message { get; set; }
        public string[] variables { get; set; }
    }

}
