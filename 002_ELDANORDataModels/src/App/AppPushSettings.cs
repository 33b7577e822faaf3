/*
 * Groups the push connection settings for one customer. Each entry names a hub, a listen endpoint
 * and the location IDs it covers.
 */
namespace ELDANOR.Data.Models.App
{
    public class AppPushSettings
    {
        public int CustomerId { get; set; }
        public AppPushConnectionSettings[] ConnectionSettings { get; set; }

        public class AppPushConnectionSettings
        {
            public string HubName { get; set; }
            public string ListenEndpoint { get; set; }
            public int[] LocationIds { get; set; } 
        }
    }
}
