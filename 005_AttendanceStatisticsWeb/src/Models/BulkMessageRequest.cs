/*
 * Describes one message sent to students chosen by id, using either a template id or free text,
 * with flags for SMS, email, CSV export, confidentiality and replies.
 */
namespace AttendanceStatistics.Web.Models
{
    public class BulkMessageRequest
    {
        public MessageType MessageType { get; set; }
        public int? TemplateId { get; set; }
        public string? MessageText { get; set; }
        public string? EmailSubject { get; set; }
        public bool SendSms { get; set; }
        public bool SendEmail { get; set; }
        public bool ExportCsv { get; set; }
        public bool Confidential { get; set; }
        public bool AllowReply { get; set; }
        public List<int> StudentIds { get; set; } = new();
    }
}
