/*
 * An SMS template entry with its text, language, entry type and ID, a days-before-start count, a
 * confidential flag and an AdGroup string.
 */
namespace ELDANOR.Data.Models.Sms
{
    public class SmsTemplateItem
    {
        public string Description { get; set; }
        public string TemplateText { get; set; }
        public int EntryType { get; set; }
        public int TemplateId { get; set; }
        public int LanguageId { get; set; }
        public int EntryId { get; set; }
        public int DaysBeforeStart { get; set; }
        public bool Confidential { get; set; }
        public string AdGroup { get; set; }
    }
}
