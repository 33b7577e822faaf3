/*
 * Push notification for a timetable change, carrying an Id, with Type fixed to TimetableChanged.
 */
using System.Text.Json.Serialization;

namespace ELDANOR.Data.Models.App.Notifications
{
    public class TimetableChangedPushNotification : BasePushNotificationItem
    {
        public string Id { get; set; }

        [JsonIgnore]
        public override Common.NotificationType Type
        {
            get { return Common.NotificationType.TimetableChanged; }
        }
    }
}
