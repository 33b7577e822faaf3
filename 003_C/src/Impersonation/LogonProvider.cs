/*
 * Logon provider values equal to the Win32 LogonUser LOGON32_PROVIDER constants.
 */
namespace ELDANOR.Common.Impersonation
{
    public enum LogonProvider
    {
        Default = 0,
        WinNT35 = 1,
        WinNT40 = 2,
        WinNT50 = 3
    }
}
