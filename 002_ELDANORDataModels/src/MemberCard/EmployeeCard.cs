/*
 * An employee member card that adds nothing to the inherited fields.
 */
namespace ELDANOR.Data.Models.MemberCard
{
    public class EmployeeCard : BaseCard
    {
    }
}
