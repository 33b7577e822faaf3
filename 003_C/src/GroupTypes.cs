/*
 * Group scope, GlobalGroup 0 or PersonalGroup 1, numbered implicitly.
 */
namespace ELDANOR.Common
{
    public enum GroupTypes
    {
        GlobalGroup,
        PersonalGroup
    }
}
