/*
 * A batch message record whose lower-case, underscored names are kept as they stand so name-based
 * mapping matches them. The to field holds several recipients, the nullable times and
 * flash_message stay null when absent, and statuses is a single string.
 */
using System;
namespace ELDANOR.Data.Models.Sms.Sinch
{

    public class SMS
    {
        public string id { get; set; }
        public string[] to { get; set; }
        public string from { get; set; }
        public bool canceled { get; set; }
        public string body { get; set; }
        public string type { get; set; }
        public DateTime? created_at { get; set; }
        public DateTime? modified_at { get; set; }
        public string delivery_report { get; set; }
        public DateTime? expire_at { get; set; }
        public bool? flash_message { get; set; }
        public string callback_url { get; set; }
        public string client_reference { get; set; }
        public string statuses { get; set; }
    }
}
