/*
 * Holds the settings for reporting absence and sickness: flags that switch features on or off, a
 * description, template messages and two ignore markers. The strings default to empty and every
 * bool starts false.
 */
using System.Collections.Generic;

namespace ELDANOR.Data.Models.Absence
{
	public class AbsenceCallInSickSettings
    {
        public bool AbsenceOnTemplate { get; set; }
		public bool ElevplanOnTemplate { get; set; }
        public int AbsenceSettingsId { get; set; }

        public string Description { get; set; } = "";
        public bool RequireReasonOnReportAbsence { get; set; }
        public bool OnlyTouchCurrentAndFuture { get; set; }
        /// <summary>
        /// Templates has no initializer, so it stays null until assigned.
        /// </summary>
        public List<AbsenceTemplateMessage> Templates { get; set; } // Beskeder til skabeloner
        public bool AllowAllDayRegistration { get; set; }
        public bool RegisterSick { get; set; }
        public bool RegisterAbsence { get; set; }
        public string IgnoreMessageStart { get; set; } = "";
        public string IgnoreMessageEnd { get; set; } = "";
    }
}
