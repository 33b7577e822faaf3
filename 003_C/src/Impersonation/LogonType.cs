/*
 * Logon kinds whose values equal the Win32 LogonUser LOGON32_LOGON constants, starting at
 * Interactive 2.
 */
namespace ELDANOR.Common.Impersonation
{
    public enum LogonType
    {
        Interactive = 2,
        Network = 3,
        Batch = 4,
        Service = 5,
        Unlock = 7,
        NetworkClearText = 8,
        NewCredentials = 9
    }
}
