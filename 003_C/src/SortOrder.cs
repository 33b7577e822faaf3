/*
 * Sort keys starting at Fullname 1, so zero matches no member.
 */
namespace ELDANOR.Common
{
    public enum SortOrder
    {
        Fullname = 1,
        SurName,
        UserName,
        IdFromAdminSystem
    }
}
