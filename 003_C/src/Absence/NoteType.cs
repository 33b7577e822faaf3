namespace ELDANOR.Common.Absence
{
    /// <summary>
    /// Teacher is zero, so a default NoteType reads as Teacher. Every value is written out, so
    /// inserting a member does not shift the others.
    /// </summary>
    public enum NoteType
    {
        /// <summary>
        /// Comments written to a teacher, from an admin or by quick-note
        /// </summary>
        Teacher = 0,

        /// <summary>
        /// Auto generated comment from statistics
        /// </summary>
        FromStatistics = 1,

        /// <summary>
        /// For the counsellor on the bottomline
        /// </summary>
        Counselor = 2,

        /// <summary>
        /// For admins
        /// </summary>
        Admin = 3,

        /// <summary>
        /// For sending to guardians
        /// </summary>
        Guardian = 4,

        /// <summary>
        /// A note for the person who marks the absence to be aware of
        /// </summary>
        BeAwareNote = 5
    }
}
