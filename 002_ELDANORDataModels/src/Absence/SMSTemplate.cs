/*
 * SMS template text with an ID, a description, an ADGroup string and a Confidential flag.
 */
namespace ELDANOR.Data.Models.Absence
{
    public class SMSTemplate
    {
        public string ADGroup { get; set; }
        public string Description { get; set; }
        public int ID { get; set; }
        public string TemplateText { get; set; }
        public bool Confidential { get; set; }
    }
}
