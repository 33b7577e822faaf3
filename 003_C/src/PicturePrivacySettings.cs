/*
 * Picture sharing levels, from AllowAll 0 through AllowInternally to DenyAll 2.
 */
namespace ELDANOR.Common
{
    public enum PicturePrivacySettings
    {
        AllowAll = 0,
        AllowInternally = 1,
        DenyAll = 2
    }
}
