/*
 * Describes one scheduled activity with its course, start and end times, user, a registration flag
 * and a last date.
 */
using System;

namespace ELDANOR.Data.Models.Absence
{
    public class MissingRegistration
    {
        public string Activity { get; set; }
        public string ActivityDisplayName { get; set; }
        public string ActivityShortDescription { get; set; }
        public string ActivityType { get; set; }
        public string Course { get; set; }
        public string CourseDescription { get; set; }
        /// <summary>
        /// Start and end times are kept as strings while LastDate is a DateTime, so this class
        /// neither parses nor checks the times.
        /// </summary>
        public string EndTime { get; set; }
        public bool HasRegister { get; set; }
        public DateTime LastDate { get; set; }
        public string SkemaBegivenhed_ID { get; set; }
        public string SkemaBrikkerAdminServers_ID { get; set; }
        public string StartTime { get; set; }
        public string Username { get; set; }
        public string FullName { get; set; }
    }
}
