/*
 * Holds SMS sending settings: the gateway choice and credentials, timeouts and retries, a send
 * time window, country-code and local-number handling, a number list, an API token, a keyword, a
 * region and whether UCS-2 is allowed. No property has a default, so numbers start at 0 and
 * strings start at null.
 */
using System;

namespace ELDANOR.Common.SMS
{
    public class SMSSettings
    {
        public int SendTimeOut { get; set; }
        public bool StripLocalCountryCode { get; set; }
        public SMSGateWaySolution GateWaySolution { get; set; }
        public ModemTypes ModemType { get; set; }
        public string SMSGatewayDNS { get; set; }
        public string SMSGatewayUserName { get; set; }
        public string SMSGatewayPassword { get; set; }
        public int MaxReplyTime { get; set; }

        public int Days2KeepLogEntries { get; set; }

        public int SendRetries { get; set; }
        public DateTime SendStartTime { get; set; }
        public DateTime SendEndTime { get; set; }

        public int LocalNumberLength { get; set; }
        public string CountryCode { get; set; }

        /// <summary>
        /// BlackListet is not initialised, so it stays null until it is assigned and must be
        /// checked before iterating.
        /// </summary>
        public System.Collections.Generic.List<string> BlackListet { get; set; }

        public string ApiToken { get; set; }

        public string KeyWord { get; set; }

        public int Region { get; set; }
        
        public bool AllowUCS2 { get; set; }


    }
}
