namespace ELDANOR.Data.Models.UsernameGenerator.Options
{
    /// <summary>
    /// The kind of each step of a username setting, one for each step class beside it.
    /// </summary>
    public enum Options
    {
        /// <summary>
        /// Numbers follow declaration order; add step kinds at the end.
        /// </summary>
        DBField,
        Substring,
        Replace,
        ReplaceAllNonAlphanumeric
    }
}
