/*
 * One row of an absence protocol: a student, a lesson number and start date, the AbsenceCodes
 * status, and the week number and year kept as separate ints.
 */
using System;
using ELDANOR.Common.Absence;

namespace ELDANOR.Data.Models.Absence
{
    public class ProtocolRow
    {
        public string cpr { get; set; }
        public string id { get; set; }
        public int lessonNumber { get; set; }
        public DateTime startDate { get; set; }
        public AbsenceCodes status { get; set; }
        public string studentname { get; set; }
        public string login { get; set; }
        public int weekNumber { get; set; }
        public int year { get; set; }
    }
}
