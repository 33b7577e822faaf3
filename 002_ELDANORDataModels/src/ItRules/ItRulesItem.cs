/*
 * Holds a described rule as HtmlCode and HtmlCodeDk strings.
 */
namespace ELDANOR.Data.Models.ItRules
{
    public class ItRulesItem
    {
        public string Description { get; set; }
        public string HtmlCode { get; set; }
        public string HtmlCodeDk { get; set; }
    }
}
