// Stand-in for Microsoft.Azure.NotificationHubs.NotificationHubClient (Azure Notification Hubs SDK, not served; the push
// service cannot be reached). Only the members ELDANOR's NotificationManager calls; sending completes without delivering.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Azure.NotificationHubs
{
    public class NotificationHubClient
    {
        private NotificationHubClient()
        {
        }

        public static NotificationHubClient CreateClientFromConnectionString(string connectionString, string notificationHubPath) =>
            new NotificationHubClient();

        public Task SendFcmV1NativeNotificationAsync(string jsonPayload, IEnumerable<string> tags) => Task.CompletedTask;

        public Task SendAppleNativeNotificationAsync(string jsonPayload, IEnumerable<string> tags) => Task.CompletedTask;
    }
}
