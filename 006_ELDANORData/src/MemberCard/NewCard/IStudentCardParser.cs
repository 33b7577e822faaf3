// IStudentCardParser: the interface StudentCardParser implements (written from StudentCardParser).
namespace ELDANOR.Data.Controllers.MemberCard.NewCard
{
    public interface IStudentCardParser
    {
        /// <summary>
        /// Implementations may return null when no card can be built for the user.
        /// </summary>
        Models.MemberCard.NewCard GetStudentCard(string username, int lcid);
    }
}
