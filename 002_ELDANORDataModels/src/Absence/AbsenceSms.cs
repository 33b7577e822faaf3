/*
 * Holds one received SMS with its keyword, text, receive time and validity time.
 */
namespace ELDANOR.Data.Models.Absence
{
    using System;

    public class AbsenceSms
    {
        public long ID { get; set; }

        public string SmsKeyword { get; set; }

        public string SmsMessage { get; set; }

        public DateTime SmsReceiveTimestamp { get; set; }

        public DateTime SmsValidTimestamp { get; set; }
    }
}
