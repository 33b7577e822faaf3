/*
 * Holds plain settings and value records for metadata handling. MetadataOptions carries per-run
 * options such as a username, SQL texts, a separator and whether values are joined. Metadata
 * describes one item by its template, database field, surrounding static text and resolved value.
 * String properties start empty rather than null.
 */
namespace ELDANOR.Metadata
{
    public class MetadataOptions
    {
        public string Username { get; set; } = "";

        public bool JoinValues { get; set; } = true;

        public string Separator { get; set; } = "¤";

        public string SQLSentence { get; set; } = "";

        public string SQLAdminSentence { get; set; } = "";

        public MetadataPrograms MetadataProgram { get; set; }

        public int SettingsID { get; set; }

        public bool UseActivityID { get; set; }
    }

    public class Metadata
    {
        public string ObjectName { get; set; } = "";

        public string Template { get; set; } = "";

        public bool Upload { get; set; }

        public bool Required { get; set; }

        public string StaticTextPre { get; set; } = "";

        public string DBField { get; set; } = "";

        public string StaticTextPost { get; set; } = "";

        public string KeyName { get; set; } = "";

        public string Value { get; set; } = "";

        public bool FoundInTable { get; set; }

        public int TemplateNumber { get; set; }
    }
}
