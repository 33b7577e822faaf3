/*
 * Pairs the app tokens to notify with the push notification settings to use for them.
 */
using System.Collections.Generic;

namespace ELDANOR.Data.Models.App
{
    public class AppTokenForPushNotification
    {
        public List<AppTokenItem> AppTokenItems { get; set; }
        public PushNotificationSettings PushNotificationSettings { get; set; }
    }
}
