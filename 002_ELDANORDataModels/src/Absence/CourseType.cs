/*
 * Describes one course activity with its type, level, description and LastDate; no field here is
 * derived from another.
 */
using System;

namespace ELDANOR.Data.Models.Absence
{
    public class CourseType
    {
        public string Activity { get; set; }
        public string ActivityType { get; set; }
        public string Course { get; set; }
        public string CourseLevel { get; set; }
        public string Description { get; set; }
        public DateTime LastDate { get; set; }
    }
}
