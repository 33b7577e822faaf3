/*
 * Carries one absence reason, which is empty rather than null by default.
 */
namespace ELDANOR.Data.Models.Absence
{
    public class AbsenceCallInSick
    {
        public string AbsenceReason { get; set; } = "";
    }
}
