/*
 * Request body for calling in an absence; AbsenceReason defaults to string.Empty, so it is not
 * null unless set that way.
 */
namespace ELDANOR.Data.Models.Absence.CallInAbsence
{
    public class CallInAbsencePayload
    {
        public CallInAbsenceType AbsenceType { get; set; }
        public string AbsenceReason { get; set; } = string.Empty;
    }
}
