/*
 * Lending systems, ELDANOR 0 or BOSS 1, with explicit values.
 */
namespace ELDANOR.Common
{
    public enum LendingType
    {
        ELDANOR = 0,
        BOSS = 1
    }
}
