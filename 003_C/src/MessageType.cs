/*
 * Message notification kinds: Message 0, Popup 1 and PasswordExpiration 2.
 */
namespace ELDANOR.Common
{
    public enum MessageNotificationType
    {
        Message = 0,
        Popup = 1,
        PasswordExpiration = 2
    }
}
