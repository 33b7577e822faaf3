/*
 * OneRoster result codes with lowercase names: success 0 and failure 1.
 */
namespace ELDANOR.Common.OneRoster
{
    public enum CodeMajor
    {
        success = 0,
        failure = 1
    }
}
