/*
 * One heatmap cell: a day and a start time, with total and absent lessons and minutes.
 */
using System.Text.Json.Serialization;

namespace ELDANOR.Data.Models.Absence
{
    public class HeatMapRow
    {
	    public int AbsenceLessons { get; set; }
	    public int AbsenceMinutes { get; set; }
	    public int Day { get; set; }
	    public int Lessons { get; set; }
	    public int Minutes { get; set; }
	    public string StartTime { get; set; }

	    /// <summary>
	    /// Computed, and skipped by System.Text.Json: 45 absent minutes out of 180 gives 25, and
	    /// Minutes of 0 gives 0 instead of dividing by zero.
	    /// </summary>
	    [JsonIgnore]
        public double AbsencePercentage => Minutes > 0 ? ((double)AbsenceMinutes / Minutes) * 100 : 0;
    }
}
