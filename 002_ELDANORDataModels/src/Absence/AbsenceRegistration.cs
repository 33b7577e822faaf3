/*
 * Holds one registration: a student ID string, a lateness value kept as a string, an absence
 * status and a change flag.
 */
using System.ComponentModel;

using ELDANOR.Common.Absence;

namespace ELDANOR.Data.Models.Absence
{
    public class AbsenceRegistration
    {
        [DisplayName("ID")]
        public string SLI_ID { get; set; }

        public string TooLate { get; set; }

        public AbsenceCodes Status { get; set; }

        /// <summary>
        /// Starts true, so the parameterless constructor yields a changeable registration. The
        /// other constructor overwrites it.
        /// </summary>
        public bool AllowChange { get; set; } = true;

        public AbsenceRegistration()
        {
        }

        public AbsenceRegistration(string sliId, string tooLate, AbsenceCodes absenceStatus, bool allowChange)
        {
            this.SLI_ID = sliId;
            this.TooLate = tooLate;
            this.Status = absenceStatus;
            this.AllowChange = allowChange;
        }
    }
}
