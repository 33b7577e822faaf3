/*
 * A batch report with an array of statuses, each carrying a code, a count and a status text. The
 * codes and counts are long integers.
 */
namespace ELDANOR.Data.Models.Sms.Sinch
{

    public class SMSReport
    {
        public string batch_id { get; set; }
        public Status[] statuses { get; set; }
        public long total_message_count { get; set; }
        public string type { get; set; }
    }

    public class Status
    {
        public long code { get; set; }
        public long count { get; set; }
        public string status { get; set; }
    }

}
