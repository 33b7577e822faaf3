/*
 * One student's day, with the number of lessons attended and the minutes that were available and
 * absent.
 */
using System;

namespace ELDANOR.Data.Models.Absence
{
    public class ContinuousDay
    {
        public int SLI_ID { get; set; }
        public DateTime StartDate { get; set; }
        public string studentname { get; set; }
        public string login { get; set; }
        public int LessonsThere { get; set; }
        public int AvailableMinutes { get; set; }
        public int AbsMinutes { get; set; }
        /// <summary>
        /// IsAbsent looks only at LessonsThere: a value of 0 gives true even when AbsMinutes is 0,
        /// and 1 gives false even when AbsMinutes equals AvailableMinutes.
        /// </summary>
        public bool IsAbsent { get { return LessonsThere == 0; } }
    }
  }
