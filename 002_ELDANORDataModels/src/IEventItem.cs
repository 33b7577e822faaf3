/*
 * Declares an empty interface that types implement only as a marker.
 */
namespace ELDANOR.Data.Models
{
    public interface IEventItem
    {
    }
}
