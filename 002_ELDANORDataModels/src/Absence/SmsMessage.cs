/*
 * A received SMS message: its text and the time it came in.
 */
using System;

namespace ELDANOR.Data.Models.Absence
{
    public class SmsMessage
    {
        public string Message { get; set; }
        public DateTime Received { get; set; }
    }
}
