/*
 * Two internal classes with no members, visible only inside this assembly.
 */
namespace ELDANOR.Data.Models.OneRoster
{
    internal class AcademicSessions
    {
    }

    internal class BaseModel
    {
    }
}
