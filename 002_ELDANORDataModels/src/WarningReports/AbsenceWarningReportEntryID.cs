/*
 * Numbers the first, second and third absence warnings as 1 to 3.
 */
namespace ELDANOR.Data.Models.WarningReports
{
    public enum AbsenceWarningReportEntryID
    {
        FirstWarning = 1,
        SecondWarning = 2,
        ThirdWarning = 3
    }
}
