/*
 * Push notification whose Type is fixed to Alert. The enum itself is left out of JSON.
 */
using System.Text.Json.Serialization;

namespace ELDANOR.Data.Models.App.Notifications
{
    public class AlertPushNotification : BasePushNotificationItem
    {
        [JsonIgnore]
        public override Common.NotificationType Type
        {
            get { return Common.NotificationType.Alert; }
        }
    }
}
