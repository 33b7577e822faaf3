/*
 * Carries a student's reason for one event on one server, with an option to give it for the whole
 * day.
 */
namespace ELDANOR.Data.Models.Absence
{
    public class StudentReasonRequest
    {
        public int serverId { get; set; }
        public string eventId { get; set; }
        public bool giveAllDay { get; set; }
        public string reason { get; set; }
        public string student { get; set; }
        public long SLI_ID { get; set; }
    }
}
