/*
 * One SMS alert template with its ID, a location settings ID, a description and its text.
 */
namespace ELDANOR.Data.Models.Sms.Alert
{
    public class SmsAlertTemplateItem
    {
        public int SmsTemplateId { get; set; }
        public int LocationSettingsId { get; set; }
        public string Description { get; set; }
        public string TemplateText { get; set; }
    }
}
