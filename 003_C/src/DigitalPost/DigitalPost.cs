/*
 * Two enums: which system sent a Digital Post item, and its delivery status, numbered 0 to 6.
 */
namespace ELDANOR.Common.DigitalPost
{
    public enum SenderSystem
    {
        Welcome = 0,
        Manual = 1
    }

    public enum Status
    {
        InQueue = 0,
        SentDigitalPost = 1,
        FailedDigitalPost = 2,
        SentMail = 3,
        FailedMail = 4,
        NotSent = 5,
        SuccessDigitalPost = 6
    }
}
