/*
 * OneNote options, Sections 0 and UseNameInsteadOfTitle 1, numbered implicitly.
 */
namespace ELDANOR.Common.Office_365
{
    public enum OnenoteSetting
    {
        Sections,
        UseNameInsteadOfTitle
    }
}
