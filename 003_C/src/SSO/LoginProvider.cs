/*
 * Fixes each login provider's number explicitly, from 0 through 3.
 */
namespace ELDANOR.Common.SSO
{
    public enum LoginProvider
    {
        AD = 0,
        AzureAD = 1,
        Scrive_dkMitID = 2,
        Scrive_dkMitIDErhverv = 3
    }
}
