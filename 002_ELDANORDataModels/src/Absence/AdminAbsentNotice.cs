/*
 * An absence notice set by an administrator for one SLI_ID over the span from StartDate to
 * EndDate, recording who created it and who last changed it.
 */
using System;
using ELDANOR.Common.Absence;

namespace ELDANOR.Data.Models.Absence
{
    public class AdminAbsentNotice
    {
        public long ID { get; set; }
        public int SLI_ID { get; set; }
        public string Message { get; set; }
        public AbsenceCodes AbsenceStatus { get; set; }
        public string AbsenceStatusName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// The audit times are DateTimeOffset values that keep their UTC offset, while StartDate
        /// and EndDate are plain DateTime values without one.
        /// </summary>
        public DateTimeOffset LastUpdated { get; set; }
        public string UpdatedBy { get; set; }
        public string createdBy { get; set; }
        public DateTimeOffset WhenCreated { get; set; }
        /// <summary>
        /// These are three independent flags, and nothing here stops several of them from being
        /// true together.
        /// </summary>
        public bool OverwriteStudentReason { get; set; }
        public bool OverwriteManual { get; set; }
        public bool OverwriteAutomatic { get; set; }
        public string UserName { get; set; }
    }
}
