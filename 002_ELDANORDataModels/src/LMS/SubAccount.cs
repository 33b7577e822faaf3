/*
 * Describes one sub-account setting as public fields: IDs linking it to its settings, parent and
 * root, a database field and SQL criteria, external and internal IDs, connection strings and staff
 * options.
 */
namespace ELDANOR.Data.Models.LMS
{
    public class SubAccount
    {
        #region Properties
        public int SettingsID;
        public int OrganizationSettings_ID;
        public int ParentSettings_ID;
        public int InstallationID;
        public int ID;
        public int ParentAutoNumber;
        public int AutoNumber;
        public int RootAccountID;
        public string Description = "";
        public string DBField = "";
        public string DBFieldDisplayName = "";
        public string SQLCriteria = "";
        public string ParentExternal_ID = "";
        public string External_ID = "";
        public string External_DisplayName = "";
        public string Internal_ID = "";
        public string AddonSelectStr = "";
        public string AddonWhereStr = "";
        public string Source_Organization = "";
        public string Username = "";
        public string Password = "";
        public string URL = "";
        public string Domain = "";
        public string AccessToken = "";
        public string AddStaffAs = "";
        /// <summary>
        /// Starts true. Every other field here starts at 0 or an empty string.
        /// </summary>
        public bool AddStaffAsRequireParentCriterias = true;
        #endregion
        #region Methods
        /// <summary>
        /// MemberwiseClone copies every field, and all of them are ints, bools or strings, so
        /// changing a field on the copy leaves the original unchanged.
        /// </summary>
        public SubAccount ShallowCopy()
        {
            return (SubAccount)MemberwiseClone();
        }
        #endregion
    }
}
