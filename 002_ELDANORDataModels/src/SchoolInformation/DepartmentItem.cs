/*
 * Contact, social and descriptive details of one department, plus large and small image URLs.
 * Every property except the integer ID is a string that starts null.
 */
namespace ELDANOR.Data.Models.SchoolInformation
{
    public class DepartmentItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string Email { get; set; }
        public string Twitter { get; set; }
        public string Facebook { get; set; }
        public string Website { get; set; }
        public string ShortDescription { get; set; }

        public string ImageUrlLarge { get; set; }
        public string ImageUrlSmall { get; set; }
    }
}
