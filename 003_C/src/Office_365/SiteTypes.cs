/*
 * Site kinds, numbered implicitly from DefaultSite 0 to Wizdom 3.
 */
namespace ELDANOR.Common.Office_365
{
    public enum SiteTypes
    {
        DefaultSite,

        Skolebordet,

        ELDANOR,

        Wizdom
    }
}
