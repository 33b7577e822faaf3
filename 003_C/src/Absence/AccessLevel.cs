namespace ELDANOR.Common.Absence
{
    /// <summary>
    /// Numbers are explicit and do not follow declaration order: Unknown (-1) sits between Student
    /// (3) and Admin (4).
    /// </summary>
    public enum AccessLevel
    {
        /// <summary>
        /// The list and the student view. For marking staff typically
        /// </summary>
        Teacher = 0,
        /// <summary>
        /// Your assigned students for counselors
        /// </summary>
        Counsoler = 1,
        /// <summary>
        /// Your section students for "Division leaders"
        /// </summary>
        Headmaster = 2,
        /// <summary>
        /// For the student themselves
        /// </summary>
        Student = 3,
        /// <summary>
        /// Not (yet) known: no access
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// Administrators: the whole institution
        /// </summary>
        Admin = 4,
        /// <summary>
        /// Staff who see only their own data, without the sidebar
        /// </summary>
        Employee = 5,
        /// <summary>
        /// Limited view of the student information
        /// </summary>
        Limited = 6,
        /// <summary>
        /// May view and print, but not edit
        /// </summary>
        ViewAndPrintOnly = 7,
        /// <summary>
        /// The leader of the whole institution
        /// </summary>
        InstitutionLeader = 8,
        /// <summary>
        /// A leader of a division or education
        /// </summary>
        Lead = 9
    }
}
