/*
 * Describes a follow-up for the students listed in SLI_IDs: flags for email and CSV output, plus
 * message text, subject, sender and recipient.
 */
namespace ELDANOR.Data.Models.Absence
{
    using System.Collections.Generic;

    public class MarkFollowUp
    {
        public bool IsEmail { get; set; }

        public bool IsCSV { get; set; }

        public string Message { get; set; }

        public string EmailSubject { get; set; }

        public string MessageFrom { get; set; }

        public string MessageTo { get; set; }

        public List<int> SLI_IDs { get; set; }
    }
}
