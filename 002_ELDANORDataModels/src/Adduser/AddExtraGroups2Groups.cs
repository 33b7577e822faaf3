/*
 * Describes one group by name and distinguishedName with three flags, held as public fields rather
 * than properties.
 */
namespace ELDANOR.Data.Models.Adduser
{
    public class AddExtraGroups2Groups
    {
        public string GroupName = "";
        public string distinguishedName = "";
        public bool MailEnabled;
        public bool AddToActivities;
        public bool AddToTemplateGroups;
    }
}
