/*
 * Declares the modem release, the entry channel (SMS or email), the send status and which SMS
 * gateway solution is chosen.
 */
namespace ELDANOR.Common.SMS
{
    public enum ModemTypes
    {
        Release1
    }

    public enum EntryTypes
    {
        SMS = 0,
        Email = 1
    }

    public enum SMSStatus
    {
        Submitted = 0,
        Sent = 1,
        Failed = 2
    }

    public enum SMSGateWaySolution
    {
        GatewayAPI,
        Sinch
    }
}
