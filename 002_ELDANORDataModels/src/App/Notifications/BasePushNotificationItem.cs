/*
 * Base for push notifications: title, message and metadata, with each subclass fixing its kind
 * through Type.
 */
using System.Text.Json.Serialization;

namespace ELDANOR.Data.Models.App.Notifications
{
    public abstract class BasePushNotificationItem
    {
        public string Title { get; set; } = string.Empty;

        public string Message { get; set; } = "";

        [JsonIgnore]
        public abstract Common.NotificationType Type { get; }
        
        /// <summary>
        /// Writes the kind to JSON under the name Type as its integer in string form, so an enum
        /// value of 3 is sent as "3".
        /// </summary>
        [JsonPropertyName("Type")]
        public string type
        {
            get { return ((int)Type).ToString(); }
        }

        public string Metadata { get; set; }

        /// <summary>
        /// Every instance returns -1, so hash-based collections place all notifications in one
        /// bucket and tell them apart only by Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return -1;
        }
    }
}
