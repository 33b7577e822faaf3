/*
 * Describes one entry by login, with display names, a type, styling and click strings, lock and
 * disabled flags, a template number and its object type.
 */
using ELDANOR.Common;

namespace ELDANOR.Data.Models.App
{
    public class SchemaActive
    {
        public string Login { get; set; }

        public string DisplayName { get; set; }
        public string Type { get; set; }
        public string TypeName { get; set; }
        public string Style { get; set; }
        public string ActivityClick { get; set; }
        public string SelectBoxStyle { get; set; }
        public bool Locked { get; set; }
        public bool Disabled { get; set; }
        public int PrimaryTemplateNumber { get; set; }
        public string ShortDisplayName { get; set; }
        public ObjectTypes ObjectType { get; set; }
    }
}
