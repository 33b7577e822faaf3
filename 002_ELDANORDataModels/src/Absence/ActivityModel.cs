/*
 * Names one activity and lists its student absence rows; CourseActivitiesModel groups these per
 * course.
 */
using System.Collections.Generic;

namespace ELDANOR.Data.Models.Absence
{
    public class ActivityModel
    {
        public string activity { get; set; }

        public List<CourseActivityTable> courseActivityTable { get; set; }
    }
}
