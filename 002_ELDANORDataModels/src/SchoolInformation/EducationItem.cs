/*
 * One education entry with a headline, a short description, an integer ParentId, and large and
 * small image URLs.
 */
namespace ELDANOR.Data.Models.SchoolInformation
{
    public class EducationItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Headline { get; set; }
        public string ShortDescription { get; set; }
        public int ParentId { get; set; }
        public string ImageUrlLarge { get; set; }
        public string ImageUrlSmall { get; set; }
    }
}
