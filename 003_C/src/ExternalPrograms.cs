/*
 * External program identifiers, numbered implicitly from Excel 0 to Studily 8.
 */
namespace ELDANOR.Common
{
    public enum ExternalPrograms
    {
        Excel,
        iMacros,
        Exchange,
        Office365,
        GoogleApps,
        Fronter,
        Lectio,
        itsLearning,
        Studily
    }
}
