/*
 * Upcoming lesson count and minutes; FutureEndDate is nullable and can be absent.
 */
using System;

namespace ELDANOR.Data.Models.Absence.Tendency
{
    public class FutureInfo
    {
        public DateTime? FutureEndDate { get; set; }
        public int LessonCount { get; set; }
        public int Minutes { get; set; }
    }
}
