/*
 * Parameters for a CSV export: the entity's name, a date range and the categories held in one
 * string.
 */
namespace AttendanceStatistics.Web.Models
{
    public class CsvExportRequest
    {
        public string EntityName { get; set; } = string.Empty;
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string Categories { get; set; } = string.Empty;
    }
}
