// Graph.API: ELDANOR's small wrapper over Microsoft Graph (6.x), written from its caller SendMailAsyncGraph.
using System.Threading.Tasks;
using Azure.Identity;
using Microsoft.Graph;
using Microsoft.Graph.Users.Item.SendMail;

namespace Graph.API
{
    public class ConnectionSettings
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string TenantId { get; set; }
    }

    public class GraphClient
    {
        public GraphServiceClient graphClient;

        public GraphClient(ConnectionSettings Settings)
        {
            // Signs in as the application with tenant, client id and secret; the .default scope
            // asks for whatever Graph permissions are granted to that application.
            graphClient = new GraphServiceClient(new ClientSecretCredential(Settings.TenantId, Settings.ClientId, Settings.ClientSecret), new[] { "https://graph.microsoft.com/.default" });
        }
    }

    public class Users
    {
        private readonly GraphServiceClient graphClient;

        public Users(GraphServiceClient graphClient)
        {
            this.graphClient = graphClient;
        }

        public async Task SendMail(string From, SendMailPostRequestBody Body)
        {
            // Sends as the mailbox named by From, an id or principal name, through the Graph
            // sendMail action; the body carries the message and whether to keep it in sent items.
            await graphClient.Users[From].SendMail.PostAsync(Body);
        }
    }
}
