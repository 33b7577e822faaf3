/*
 * Two reason records. StudentReason ties a reason text to SkemaBrikkerAdminServers_ID and
 * SkemaBegivenhed_ID, with a creation time and a long ID. The serializable FutureStudentReason
 * covers an SLI_ID from a start time to an end time, with an int ID and a nullable WhenCalculated.
 */
using System;

namespace ELDANOR.Data.Models.Absence
{
    public class StudentReason
    {
        public long ID { get; set; }
        public string Reason { get; set; }
        public string SkemaBrikkerAdminServers_ID { get; set; }
        public string SkemaBegivenhed_ID { get; set; }
        public DateTime WhenCreated { get; set; }
    }
    
    [Serializable]
    public class FutureStudentReason
    {
        public int ID { get; set; }
        public int SLI_ID { get; set; }
        public string Reason { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public DateTimeOffset? WhenCalculated { get; set; }
    }
}
