/*
 * Profile states with lowercase names, numbered implicitly from success 0 to validationError 5.
 */
namespace ELDANOR.Common.Office_365
{
    public enum SDSProfileStatus
    {
        success,
        inProgress,
        paused,
        error,
        quarantined,
        validationError
    }
}
