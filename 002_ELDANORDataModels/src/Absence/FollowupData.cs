/*
 * Row for absence follow-up lists: a student's names, AbsencePercent as a float, the count of
 * continuous absence days, the trend and the last message data. LastMsgSent is nullable, so a
 * student who has been sent no message can carry null.
 */
using System;

namespace ELDANOR.Data.Models.Absence
{
    public class FollowupData
    {
        public int SLI_ID { get; set; }
	    public string GivenName { get; set; }
	    public string SurName { get; set; }
	    public float AbsencePercent { get; set; }
	    public int ContinoiusAbsenceDays { get; set; }
	    public string StudieNR { get; set; }
        public string InternshipCategoryCode { get; set; }
	    public decimal Trend { get; set; }
	    public bool hasNotes { get; set; }
        public DateTime? LastMsgSent { get; set; }
        public string LastMsgSentBy { get; set; }
        public string BeAwareNote { get; set; }
        public string CPR { get; set; }
    }
}
