/*
 * Lender kinds: Teacher 0, Student 1 and External 2, numbered explicitly.
 */
namespace ELDANOR.Common
{
    public enum LenderType
    {
        Teacher = 0,
        Student = 1,
        External = 2
    }
}
