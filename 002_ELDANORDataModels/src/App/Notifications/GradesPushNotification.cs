/*
 * Push notification whose Type is fixed to Grades, with the enum kept out of JSON.
 */
using System.Text.Json.Serialization;

namespace ELDANOR.Data.Models.App.Notifications
{
    public class GradesPushNotification : BasePushNotificationItem
    {
        [JsonIgnore]
        public override Common.NotificationType Type
        {
            get { return Common.NotificationType.Grades; }
        }
    }
}
