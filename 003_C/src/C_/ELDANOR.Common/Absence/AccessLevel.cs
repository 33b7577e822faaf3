namespace ELDANOR.Common.Absence
{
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
        Student = 3
    }
}
