/*
 * A history text with large and small image URLs.
 */
namespace ELDANOR.Data.Models.SchoolInformation
{
    public class HistoryItem
    {
        public string Description { get; set; }
        public string ImageUrlLarge { get; set; }
        public string ImageUrlSmall { get; set; }
    }
}
