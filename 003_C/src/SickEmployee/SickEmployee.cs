/*
 * Declares two keyword types, Sick and Well, numbered 0 and 1 by position.
 */
namespace ELDANOR.Common.SickEmployee
{
    public enum KeyWordTypes
    {
        Sick,
        Well
    }
}
