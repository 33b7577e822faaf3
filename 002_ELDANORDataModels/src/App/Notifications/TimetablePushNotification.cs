/*
 * Push notification with Type fixed to Timetable and no extra fields.
 */
using System.Text.Json.Serialization;

namespace ELDANOR.Data.Models.App.Notifications
{
    public class TimetablePushNotification : BasePushNotificationItem
    {
        [JsonIgnore]
        public override Common.NotificationType Type
        {
            get { return Common.NotificationType.Timetable; }
        }
    }
}
