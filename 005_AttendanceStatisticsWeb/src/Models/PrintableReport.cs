/*
 * Describes a printable report: the searched object, its report key, key strings for its name and
 * description, and optional extra data of any type.
 */
using ELDANOR.Data.Models;

namespace AttendanceStatistics.Web.Models
{
    public class PrintableReport
    {
        public string SearchObject { get; set; } = "";
        public ReportKey ReportKey { get; set; }
        public string NameKey { get; set; } = "";
        public string DescriptionKey { get; set; } = "";
        
        public object? AdditionalData { get; set; }
    }
}
