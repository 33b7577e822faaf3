/*
 * Message push notification that also carries a message kind. The kind is written to JSON under
 * MessageType as its integer in string form, in the same way as the base Type.
 */
using System.Text.Json.Serialization;

using ELDANOR.Common;

namespace ELDANOR.Data.Models.App.Notifications
{
    public class MessagePushNotification : BasePushNotificationItem
    {
        [JsonIgnore]
        public override NotificationType Type
        {
            get { return NotificationType.Message; }
        }
        [JsonIgnore]
        public MessageNotificationType MessageType { get; set; }

        [JsonPropertyName("MessageType")]
        public string messageType
        {
            get { return ((int)MessageType).ToString(); }
        }
    }
}
