/*
 * One teacher activity entry with its type, description and LastDate.
 */
using System;

namespace ELDANOR.Data.Models.Absence
{
    public class TeacherActivity
    {
        public string Activity { get; set; }
        public string ActivityType { get; set; }
        public string Description { get; set; }
        public DateTime LastDate { get; set; }
    }
}
