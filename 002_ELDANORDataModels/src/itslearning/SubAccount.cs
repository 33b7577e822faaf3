/*
 * Describes one sub-account setting as public fields: IDs tying it to its settings, installation
 * and parent, admin credentials, a parent ID, SQL select and where parts, a display name and
 * database criteria.
 */
namespace ELDANOR.Data.Models.itslearning
{
    public class SubAccount
    {
        #region Properties
        public int ID;
        public int SettingsID;
        public int OrganizationSettings_ID;
        public int InstallationID;
        public int ParentSettings_ID;
        public int ParentAutoNumber;
        public int AutoNumber;
        public string Source_Organization = "";
        public string AdmUser = "";
        public string AdmPassword = "";
        public string Parentitslearning_ID = "";
        public string AddonSelectStr = "";
        public string AddonWhereStr = "";
        public string DisplayName = "";
        public string DBField = "";
        public string SQLCriteria = "";
        public string itslearning_ID = "";
        #endregion
        #region Methods
        /// <summary>
        /// Every field is an int or a string, so the MemberwiseClone copy can be changed without
        /// affecting the original.
        /// </summary>
        public SubAccount ShallowCopy()
        {
            return (SubAccount)MemberwiseClone();
        }
        #endregion
    }
}
