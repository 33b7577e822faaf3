/*
 * Describes one absence entry for a student in one activity: who, which activity and course, when
 * it ran, the absence status and minutes, and any student reason, notes and verification.
 */
using System;

namespace ELDANOR.Data.Models.Absence
{
    using ELDANOR.Common.Absence;

    public class AbsenceEvent
    {
        public string EventId { get; set; }
        public int ServerId { get; set; }
        public string LessonNumber { get; set; }
        public string StudentLogin { get; set; }
        public int SliId { get; set; }
        public string StudentName { get; set; }
        public string Activity { get; set; }
        public string ActivityDisplayName { get; set; }
        public string ActivityShortDescription { get; set; }
        public string ActivityDescription { get; set; }
        public string ActivityType { get; set; }
        public string Course { get; set; }
        public string CourseDescription { get; set; }
        public string CourseShortDescription { get; set; }
        public string StudentReason { get; set; }
        /// <summary>
        /// StartDate, StartTime and EndTime are three separate DateTime values, and nothing here
        /// keeps them consistent with each other.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        /// <summary>
        /// AbsenceCodes comes from ELDANOR.Common.Absence through the using directive inside the
        /// namespace.
        /// </summary>
        public AbsenceCodes Status { get; set; }
        public int MinutesAbsence { get; set; }
        public int MinutesTotal { get; set; }
        public string Note { get; set; }
        public string NoteOwner { get; set; }
        /// <summary>
        /// NoteType and ReasonMaxreceivetimestamp are nullable, so null marks no value. The other
        /// value-type members always hold one.
        /// </summary>
        public int? NoteType { get; set; }
        public string AdminNote { get; set; }
        public bool VisibleForStudent { get; set; }
        public DateTime? ReasonMaxreceivetimestamp { get; set; }
        public bool Verified { get; set; }
    }
}
