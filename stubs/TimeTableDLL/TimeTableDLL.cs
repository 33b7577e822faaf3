// Stand-in for the proprietary TimeTableDLL (timetable engine, not available). Written from its callers in ELDANOR.Data.Controllers
// (Timetable, Homework, Registration): only the members they use. It cannot evaluate the SQL criteria; it returns the
// timetable items it was given, as the engine would return the blocks that match.
using System.Collections.Generic;
using System.Linq;
using ELDANOR.Common;
using ELDANOR.Data.Models;

namespace TimeTableDLL
{
    public class ControlOptions
    {
        public bool Absence_Verified { get; set; }
        public bool UseAbsence_TimeTable { get; set; }
        public bool Absence_Status { get; set; }
        public ObjectTypes ObjectType { get; set; }
        public string SQLCriteria { get; set; }
        public LanguageTypes Language { get; set; }
        public bool Prefix { get; set; }
    }

    public class TimeTableDLL
    {
        private readonly List<TimetableItem> items;

        public TimeTableDLL(IEnumerable<TimetableItem> items = null)
        {
            this.items = items?.ToList() ?? new List<TimetableItem>();
        }

        public IEnumerable<TimetableItem> TimeTable(ControlOptions options) => items.ToList();
    }
}
