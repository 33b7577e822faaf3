namespace ELDANOR.Common
{
    /// <summary>
    /// Different SQL groups that are acceccible for all ELDANOR servers
    /// </summary>
    public enum SQLGroupType
    {
        /// <summary>
        /// Starts at 1, so a zero value names no group.
        /// </summary>
        Site_Settings = 1,
        Template_Settings = 2
    }
}
