/*
 * Pairs an activity with a list of activity types, each held as a lowercase label and value pair.
 */
using System.Collections.Generic;

namespace ELDANOR.Data.Models.Absence
{
    public class ActivityTypeSearch
    {
        public string Activity { get; set; }
        public List<ActivityTypeSearchItem> ActivityTypes { get; set; }
    }

    public class ActivityTypeSearchItem
    {
        public string label { get; set; }
        public string value { get; set; }
    }
}
