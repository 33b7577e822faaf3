/*
 * News push notification that adds the ID of the news item it refers to.
 */
using System.Text.Json.Serialization;

namespace ELDANOR.Data.Models.App.Notifications
{
    public class NewsPushNotification : BasePushNotificationItem
    {
        public string NewsId { get; set; }

        [JsonIgnore]
        public override Common.NotificationType Type
        {
            get { return Common.NotificationType.News; }
        }
    }
}
