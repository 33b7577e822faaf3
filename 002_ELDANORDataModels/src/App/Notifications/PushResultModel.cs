/*
 * Records the outcome of sending one push notification to one push token and app token.
 */
namespace ELDANOR.Data.Models.App.Notifications
{
    public class PushResultModel
    {
        public PushResult Result { get; set; }
        public string PushToken { get; set; }
        public int AppTokenId { get; set; }
        public BasePushNotificationItem PushNotification { get; set; }

        public enum PushResult
        {
            /// <summary>
            /// Unknown is the first member, with value 0, so a new model's Result is Unknown until
            /// set.
            /// </summary>
            Unknown,
            Success,
            InvalidRegistration,
            MissingRegistration,
            NotRegistered,
            InvalidPackageName
        }
    }
}
