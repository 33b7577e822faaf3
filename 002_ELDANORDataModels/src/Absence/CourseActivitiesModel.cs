/*
 * Groups ActivityModel entries under one course name; the list starts null.
 */
using System.Collections.Generic;

namespace ELDANOR.Data.Models.Absence
{
    public class CourseActivitiesModel
    {
        public List<ActivityModel> activities { get; set; }
        public string course { get; set; }
    }
}
