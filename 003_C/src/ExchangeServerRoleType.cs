/*
 * Exchange server roles as single-bit hex values, combinable with bitwise OR.
 */
namespace ELDANOR.Common
{
    public enum ExchangeServerRoleType
    {
        Mailbox = 0x02,
        CAS = 0x04,
        UM = 0x10,
        HUB = 0x20,
        Edge = 0x40
    }
}
