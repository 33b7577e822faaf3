/*
 * Carries one student's absence for a day as whole minutes, plus follow-up fields such as trend, a
 * notes flag and the last message sent.
 */
using System;

namespace ELDANOR.Data.Models.Absence
{
    public class AbsencePrDay
    {
        public int SLI_ID { get; set; }
        public string GivenName { get; set; }
        public string SurName { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Nothing here ties AbsenseMinutes and PresentMinutes to TotalMinutes; any consistency
        /// depends on whoever fills the object.
        /// </summary>
        public int AbsenseMinutes { get; set; }
        public int TotalMinutes { get; set; }
        public int PresentMinutes { get; set; }
        public string StudieNR { get; set; }
        public string InternshipCategoryCode { get; set; }
        public decimal Trend { get; set; }
        public bool hasNotes { get; set; }
        /// <summary>
        /// LastMsgSent is a string here, while FollowupData declares a property of the same name as
        /// DateTime?.
        /// </summary>
        public string LastMsgSent { get; set; }
        public string LastMsgSentBy { get; set; }
        public string BeAwareNote { get; set; }
    }
}
