/*
 * Distinguishes two kinds of call-in absence: sickness and other absence.
 */
namespace ELDANOR.Data.Models.Absence.CallInAbsence
{
    public enum CallInAbsenceType
    {
        Sick,
        Absence
    }
}
