/*
 * Sends a push notification through Azure Notification Hubs to both FCM v1 and APNs devices,
 * addressed by tag. SetClient has to run first, since it creates the hub client that
 * SendNotification uses. SendNotification builds one native payload per platform, splits the
 * target tags into batches of 20, and starts a send to both platforms for every batch at once. The
 * static helpers build the tag strings that callers pass as targets.
 */
using System;
using System.Linq;
using ELDANOR.Data.Models.App.Notifications;
using System.Threading.Tasks;
using Microsoft.Azure.NotificationHubs;
using System.Text.Json;

namespace ELDANOR.Data.Controllers.Notifications
{
    public class NotificationManager
    {
        /// <summary>
        /// This stays null until SetClient runs, so SendNotification throws a
        /// NullReferenceException when called first. Each SetClient call replaces the client for
        /// later sends.
        /// </summary>
        NotificationHubClient client;
        public void SetClient(string hubName, string endpoint)
        {
            client = NotificationHubClient.CreateClientFromConnectionString(endpoint, hubName);
        }
        public async Task SendNotification(BasePushNotificationItem notification, string[] targets)
        {
            // Casting to object makes System.Text.Json serialize the runtime type, so properties
            // of a derived notification class are included in data.
            string apnsNotification = JsonSerializer.Serialize(
                new
                {
                    aps = new
                    {
                        alert = new
                        {
                            title = notification.Title,
                            body = notification.Message
                        },
                        sound = "default"
                    },
                    data = (object)notification
                });
            string fcmNotification = JsonSerializer.Serialize(
                new
                {
                    message = new
                    {
                        notification = new
                        {
                            title = notification.Title,
                            body = notification.Message
                        },
                        data = (object)notification
                    }
                });

            var tasks = new System.Collections.Generic.List<Task>();
            // For 45 targets, i takes 0, 20 and 40, giving batches of 20, 20 and 5 and six send
            // tasks. Math.Min never yields less than Take would already return.
            for (int i = 0; i < targets.Length; i += 20)
            {
                var batch = targets.Skip(i).Take(Math.Min(targets.Length - i, 20)).ToArray();
                tasks.Add(client.SendFcmV1NativeNotificationAsync(fcmNotification, batch));
                tasks.Add(client.SendAppleNativeNotificationAsync(apnsNotification, batch));
            }
            // All sends run concurrently; if any fails, the returned task faults once every send
            // has finished.
            await Task.WhenAll(tasks);
        }
        public static string UsernameTag(int customerId, string username)
        {
            // For example, UsernameTag(12, "u1") gives "12#user#u1"; the customer ID prefix keeps
            // tags apart between customers.
            return $"{customerId}#user#{username}";
        }
        public static string LocationTag(int customerId, int locationId)
        {
            return $"{customerId}#location#{locationId}";
        }
        public static string BroadcastTag(int customerId)
        {
            return $"{customerId}#broadcast";
        }
    }
}
