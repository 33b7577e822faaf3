/*
 * Sends push notifications to users of one customer database, finding each user's Notification Hub
 * settings through their Students.TemplateNumber in ConfigurationTable. Stored hub endpoints pass
 * through EncryptDecrypt.GetDecryptedValue with the caller's encryption flag and salt. Each send
 * method points the single NotificationManager at a hub with SetClient and then targets
 * UsernameTag tags. Calls on one instance therefore use whichever hub was set last.
 * GetPushSettings returns the listen-side hub settings for a user instead of sending anything.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Azure.NotificationHubs;
using ELDANOR.Data.Models.App;
using static System.Collections.Specialized.BitVector32;
using ELDANOR.Data.Models.App.Notifications;
using System.Security.Cryptography;
using ELDANOR.Data.Utilities;

namespace ELDANOR.Data.Controllers.Notifications
{
    public class PushNotifications
    {
        readonly DbConnection connection;
        /// <summary>
        /// This one manager is shared by all send methods, and each of them points it at another
        /// hub with SetClient.
        /// </summary>
        readonly NotificationManager manager;
        public PushNotifications(DbConnection connection)
        {
            this.connection = connection;
            manager = new NotificationManager();
        }
        /// <summary>
        /// Send push notification to a user
        /// </summary>
        /// <param name="Encryption">Is database encryption active?</param>
        /// <param name="SaltBytes">The database encryption salt bytes</param>
        /// <param name="customerId">Make sure this customer ID is the correct customer the current database belongs to.</param>
        /// <param name="username">The user to send the notification to. Can be any type of user.</param>
        /// <param name="notification">The notification to send.</param>
        public async Task SendNotificationToUser(bool Encryption, byte[] SaltBytes, int customerId, string username, BasePushNotificationItem notification)
        {
            // There is no ORDER BY, so when a user's rows lead to several hubs, Top 1 takes
            // whichever row the server returns first.
            const string query = @"
Select Top 1 AppPushNotificationSettings.HubName, AppPushNotificationSettings.ManageEndPoint
From AppTokens 
Join Students On (Students.Studienr = AppTokens.UserName)
Join ConfigurationTable On (Students.TemplateNumber = ConfigurationTable.Number)
Join AppPushNotificationSettings On (ConfigurationTable.AppPushNotificationSettings_ID = AppPushNotificationSettings.ID)
where
(UserName = @username)
";
            var command = connection.CreateCommand();
            command.CommandText = query;
            command.Parameters.Add(new SqlParameter("@username", username));
            var sqlReader = command.ExecuteReader();
            // Returns without sending when the user has no AppTokens row or no linked push
            // settings.
            if (!sqlReader.HasRows)
            {
                sqlReader.Close();
                return;
            }
            sqlReader.Read();
            var hubName = sqlReader["HubName"] as string;
            var endpoint = EncryptDecrypt.GetDecryptedValue(Encryption, SaltBytes, sqlReader["ManageEndpoint"].ToString());
            sqlReader.Close();
            manager.SetClient(hubName, endpoint);
            // The notification goes to one tag only, which is this user scoped to customerId.
            await manager.SendNotification(notification, new string[] { NotificationManager.UsernameTag(customerId, username) });
        }
        /// <summary>
        /// Sends one alert to the users listed in dt, which needs AppPushNotificationSettings_ID
        /// and Username columns. Hubs are handled one at a time, and each hub's send is awaited
        /// before SetClient points the manager at the next hub.
        /// </summary>
        public async Task<BroadcastResult> SendAlertNotificationBroadcast(bool Encryption, byte[] SaltBytes, DataTable dt, int customerId, AlertPushNotification notification)
        {
            const string query = @"
Select Distinct	AppPushNotificationSettings.ID as PushSettingsID, AppPushNotificationSettings.HubName, AppPushNotificationSettings.ManageEndpoint
From ConfigurationTable
Join AppPushNotificationSettings On (ConfigurationTable.AppPushNotificationSettings_ID = AppPushNotificationSettings.ID)
";
            var command = connection.CreateCommand();
            command.CommandText = query;
            var dr = await SqlHandler.FillDataSetAsync(command);

            var groups = new List<BroadcastModel>();
            foreach (DataRow row in dr.Tables[0].Rows)
            {
                var model = new BroadcastModel
                {
                    PushSettingsId = row["PushSettingsID"] as int?,
                    HubName = row["HubName"] as string,
                    ManageEndpoint = EncryptDecrypt.GetDecryptedValue(Encryption, SaltBytes, row["ManageEndpoint"].ToString())
                };
                groups.Add(model);
            }

            var retrievedGroups = groups.GroupBy(m => m.PushSettingsId).ToArray();
            if (!retrievedGroups.Any())
            {
                // NoTargets is returned only when no settings rows exist at all. When every group
                // is skipped below, the result is still Success with TargetCount 0.
                return new BroadcastResult { Result = BroadcastResultEnum.NoTargets };
            }

            int targetCount = 0;
            foreach (var group in retrievedGroups)
            {
                if (group.Key.HasValue && group.Any())
                {
                    var first = group.First();
                    if (!string.IsNullOrEmpty(first.HubName) && !string.IsNullOrEmpty(first.ManageEndpoint))
                    {
                        manager.SetClient(first.HubName, first.ManageEndpoint);

                        var targets = new List<string>();
                        // DataTable.Select picks the rows of dt that belong to this settings ID.
                        // Rows of dt whose ID matches no settings row are never sent to.
                        foreach (var row in dt.Select(string.Format("AppPushNotificationSettings_ID = {0}", first.PushSettingsId)))
                        {
                            targets.Add(NotificationManager.UsernameTag(customerId, row["Username"].ToString()));
                        }
                        if (targets.Count != 0)
                        {
                            await manager.SendNotification(notification, targets.Distinct().ToArray());
                        }
                        // The count is taken before Distinct, so a username listed twice under one
                        // ID is sent once but counted as 2.
                        targetCount += targets.Count;
                    }
                }
            }
            return new BroadcastResult { Result = BroadcastResultEnum.Success, TargetCount = targetCount };
        }
        /// <summary>
        /// Each pair is a username and that user's own notification, and a username may appear in
        /// several pairs. All sends are started first and then awaited together.
        /// </summary>
        public async Task<BroadcastResult> SendNotificationBroadcast(bool Encryption, byte[] SaltBytes, int customerId, List<KeyValuePair<string, AlertPushNotification>> notifications)
        {
            // Only usernames with AppTokens rows and linked push settings come back, so other
            // pairs are silently dropped.
            var dataSet = await GetUserBasedSettings(notifications.Select(x => x.Key).ToList());

            var retrievedData = new List<BroadcastModel>();
            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                var model = new BroadcastModel
                {
                    PushSettingsId = row["PushSettingsID"] as int?,
                    HubName = row["HubName"] as string,
                    ManageEndpoint = EncryptDecrypt.GetDecryptedValue(Encryption, SaltBytes, row["ManageEndpoint"].ToString())
                };
                retrievedData.Add(model);
            }

            var retrievedGroups = retrievedData.GroupBy(m => m.PushSettingsId).ToArray();
            if (!retrievedGroups.Any())
            {
                return new BroadcastResult { Result = BroadcastResultEnum.NoTargets };
            }

            int targetCount = 0;
            var tasks = new List<Task>();
            foreach (var group in retrievedGroups)
            {
                if (group.Key.HasValue && group.Any())
                {
                    var first = group.First();
                    if (!string.IsNullOrEmpty(first.HubName) && !string.IsNullOrEmpty(first.ManageEndpoint))
                    {
                        manager.SetClient(first.HubName, first.ManageEndpoint);

                        var notificationsSent = new List<string>();
                        // The settings query returns one row per user and settings ID, so a user
                        // reachable through two settings IDs is sent to on both hubs and counted
                        // twice.
                        foreach (var row in dataSet.Tables[0].Select(string.Format("PushSettingsID = {0}", first.PushSettingsId)))
                        {
                            foreach (var notification in notifications.Where(x => x.Key == row["Username"].ToString()))
                            {
                                // SendNotification reads the client before its first await. Each
                                // task started here therefore uses the hub just set, even though
                                // SetClient runs again for the next group before the tasks are
                                // awaited.
                                tasks.Add(manager.SendNotification(notification.Value, new string[] { NotificationManager.UsernameTag(customerId, notification.Key) }));
                                notificationsSent.Add(notification.Key);
                            }
                        }
                        // Example: pairs ("a",n1), ("a",n2) and ("b",n3), with a and b under
                        // settings 5, give three sends and add 3 here.
                        targetCount += notificationsSent.Count;
                    }
                }
            }

            // Waits for every started send across all hubs; one failure faults the whole call
            // after the rest finish.
            await Task.WhenAll(tasks);

            return new BroadcastResult { Result = BroadcastResultEnum.Success, TargetCount = targetCount };
        }
        /// <summary>
        /// Passes the usernames as the table parameter IDs built by SQL.ConvertToSQLParameter,
        /// whose ID column the query reads. Distinct collapses rows repeated by the joins, such as
        /// a user with several AppTokens rows.
        /// </summary>
        async Task<DataSet> GetUserBasedSettings(List<string> usernames)
        {
            const string query = @"
Select Distinct Students.StudieNr As Username
, AppPushNotificationSettings.ID as PushSettingsID, AppPushNotificationSettings.HubName, AppPushNotificationSettings.ManageEndpoint
From ConfigurationTable
Join AppPushNotificationSettings On (ConfigurationTable.AppPushNotificationSettings_ID = AppPushNotificationSettings.ID)
Join Students On ConfigurationTable.Number = Students.TemplateNumber
Join AppTokens On (AppTokens.UserName = Students.StudieNr)
Where
Students.StudieNr In (Select ID From @IDs);
";
            var command = connection.CreateCommand();
            command.CommandText = query;
            command.Parameters.Add(SQL.ConvertToSQLParameter(usernames, "IDs"));
            return await SqlHandler.FillDataSetAsync(command);
        }

        /// <summary>
        /// Returns, for each hub linked to the user, the hub name, the decrypted listen endpoint
        /// and the location IDs of the configurations using it. Hubs with a NULL or empty name are
        /// excluded by the query.
        /// </summary>
        public AppPushSettings GetPushSettings(bool Encryption, byte[] SaltBytes, int customerId, string username)
        {
            const string query = @"
select distinct
	AppPushNotificationSettings.ID as PushSettingsID,
	AppPushNotificationSettings.HubName,
	AppPushNotificationSettings.ListenEndPoint,
	Location.ID as LocationID
from AppTokens 
Join Students On (Students.Studienr = AppTokens.UserName)
Join ConfigurationTable On (Students.TemplateNumber = ConfigurationTable.Number)
Left Join Location On ConfigurationTable.Location_ID = Location.ID 
Join AppPushNotificationSettings On (ConfigurationTable.AppPushNotificationSettings_ID = AppPushNotificationSettings.ID)
where
(AppPushNotificationSettings.HubName Is Not Null)
And (AppPushNotificationSettings.HubName <> '')
And (UserName = @username);
";
            var command = connection.CreateCommand();
            command.CommandText = query;
            command.Parameters.Add(new SqlParameter("@username", username));
            var dr = SqlHandler.FillDataSet(command);
            var retrievedSettings = new List<AppPushSettingWithID>();

            foreach (DataRow row in dr.Tables[0].Rows)
            {
                retrievedSettings.Add(new AppPushSettingWithID
                {
                    PushSettingsID = (int)row["PushSettingsID"],
                    HubName = row["HubName"].ToString(),
                    ListenEndpoint = EncryptDecrypt.GetDecryptedValue(Encryption, SaltBytes, row["ListenEndPoint"].ToString()),
                    LocationID = row["LocationID"] as int?
                });
            }
            var settings = new List<AppPushSettings.AppPushConnectionSettings>();
            // Rows (1, hubA, loc 3), (1, hubA, NULL) and (2, hubB, 3) give two entries: hubA with
            // [3] and hubB with [3]. The name and endpoint come from the first row of each group.
            foreach (var group in retrievedSettings.GroupBy(p => p.PushSettingsID))
            {
                var first = group.First();
                settings.Add(new AppPushSettings.AppPushConnectionSettings
                {
                    HubName = first.HubName,
                    ListenEndpoint = first.ListenEndpoint,
                    LocationIds = group.Where(g => g.LocationID.HasValue).Select(g => g.LocationID.Value).Distinct().ToArray()
                });
            }
            return new AppPushSettings
            {
                CustomerId = customerId,
                ConnectionSettings = settings.ToArray()
            };
        }
        /// <summary>
        /// One row of the GetPushSettings query before grouping by settings ID.
        /// </summary>
        private class AppPushSettingWithID
        {
            public int PushSettingsID { get; set; }
            public string HubName { get; set; }
            public string ListenEndpoint { get; set; }
            public int? LocationID { get; set; }
        }
        /// <summary>
        /// One decrypted settings row used by the broadcast methods; a null PushSettingsId makes
        /// its group be skipped.
        /// </summary>
        private class BroadcastModel
        {
            public int? PushSettingsId { get; set; }
            public string HubName { get; set; }
            public string ManageEndpoint { get; set; }
        }
        /// <summary>
        /// TargetCount sums the counts taken in each broadcast method, as described at those
        /// counts.
        /// </summary>
        public class BroadcastResult
        {
            public BroadcastResultEnum Result { get; set; }
            public int TargetCount { get; set; }
        }
        public enum BroadcastResultEnum
        {
            /// <summary>
            /// Returned only when the settings query yields no rows.
            /// </summary>
            NoTargets,
            Success
        }
    }
}
