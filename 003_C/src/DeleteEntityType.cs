/*
 * Kinds of entity a delete targets, numbered explicitly from 1.
 */
namespace ELDANOR.Common
{
    public enum DeleteEntityType
    {
        AbsenceNotes = 1,
        StudentDocuments = 2
    }
}
