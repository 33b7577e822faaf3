/*
 * Contract for fetching a user's card layout, which CardLayoutFetcher implements.
 */
namespace ELDANOR.Data.Controllers.MemberCard.NewCard
{
    public interface ICardLayoutFetcher
    {
        DbCardLayout FetchLayout(string username);
    }
}
