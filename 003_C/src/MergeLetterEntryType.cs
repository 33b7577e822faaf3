/*
 * Merge letter entry sources with explicit values 0 to 7, so reordering members does not renumber
 * them.
 */
namespace ELDANOR.Common
{
    public enum MergeLetterEntryType
    {
        MergeLetter = 0,
        ITRule = 1,
        CSV = 2,
        PasswordExpiration = 3,
        Exam = 4,
        OutOfOffice = 5,
        AbsenceWarningReports = 6,
        DigitalPost = 7
    }
}
