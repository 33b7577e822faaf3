/*
 * Office 365 group kinds: Security 0, Unified 1 and DynamicMembership 2.
 */
namespace ELDANOR.Common.Office_365
{
    public enum Office365GroupTypes
    {
        Security,
        Unified,
        DynamicMembership
    }
}
