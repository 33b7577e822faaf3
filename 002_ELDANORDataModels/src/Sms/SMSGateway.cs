/*
 * Connection settings for one SMS gateway, held as public fields. The strings default to empty,
 * and ModemType defaults to Release1.
 */
using ELDANOR.Common.SMS;

namespace ELDANOR.Data.Models.Sms
{
    public class SMSGateway
    {
        public int ID;
        public bool GateWayError;
        public string URL = "";
        public string HostName = "";
        public string UserName = "";
        public string Password = "";
        public ModemTypes ModemType = ModemTypes.Release1;
    }
}
