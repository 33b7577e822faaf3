/*
 * Wraps the text of one message template; Text starts null.
 */
namespace ELDANOR.Data.Models.Absence
{
    public class AbsenceTemplateMessage
    {
        public string Text { get; set; }
    }
}
