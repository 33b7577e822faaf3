/*
 * Extends the shared bar chart item with a numeric value, a category label, a visibility flag, an
 * optional colour and a tag object of any type.
 */
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Models
{
    public class ChartDataPoint : BarChartItem
    {
        public double Value { get; set; }
        public string Category { get; set; } = "";
        public bool IsVisible { get; set; } = true;
        public string? Color { get; set; }
        public object? Tag { get; set; }
    }
}
