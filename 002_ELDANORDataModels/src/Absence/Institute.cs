/*
 * Holds an institute's ID, name and code. Both strings default to empty.
 */
namespace ELDANOR.Data.Models.Absence
{
    public class Institute
    {
        public int Id { get; set; }
        public string InstituteName { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
    }
}
