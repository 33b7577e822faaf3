/*
 * Holds the preference object that StateManager serialises to local storage under a single key,
 * plus the grid state it keeps per grid key. The defaults set here, such as Minutes, 45-minute
 * lessons, active-only on and an open sidebar, are what a first run or a failed load yields.
 */
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Models
{
    public class GridPreference
    {
        /// <summary>
        /// A new grid preference starts on page 1 with 20 rows and no sorting or filters.
        /// </summary>
        public int PageSize { get; set; } = 20;
        public int Page { get; set; } = 1;
        public List<GridSortDescriptor> SortDescriptors { get; set; } = new();
        public Dictionary<string, string> FilterValues { get; set; } = new();
    }

    public class GridSortDescriptor
    {
        public string? Member { get; set; }
        /// <summary>
        /// The direction is kept as text, not as an enum.
        /// </summary>
        public string? SortDirection { get; set; }
    }

    public class UserPreferences
    {
        // Date interval preferences
        public string? PreferredIntervalType { get; set; }
        public DateTime? CustomIntervalStartDate { get; set; }
        public DateTime? CustomIntervalEndDate { get; set; }

        // Other preferences
        public bool OnlyActive { get; set; } = true;
        public bool ShowGrades { get; set; } = true;
        public bool ShowReasons { get; set; } = true;
        public bool SidebarOpen { get; set; } = true;
        public string Culture { get; set; } = "da-DK";

        /// <summary>
        /// Stored as an AbsenceDisplayMode enum name; StateManager ignores a value that does not
        /// parse.
        /// </summary>
        public string AbsenceDisplayMode { get; set; } = "Minutes";
        public int LessonLengthMinutes { get; set; } = 45;

        // Selected intervals per context
        public Dictionary<string, string>? SelectedIntervalTypes { get; set; }
        /// <summary>
        /// StateManager reads and writes SelectedIntervalTypes, not this dictionary.
        /// </summary>
        public Dictionary<string, string> SelectedIntervals { get; set; } = new();

        public Dictionary<string, GridPreference> GridPreferences { get; set; } = new();
        /// <summary>
        /// Values are held as object, so GetCustomPreferenceAsync casts them back to the requested
        /// type.
        /// </summary>
        public Dictionary<string, object> CustomPreferences { get; set; } = new();
    }

}
