/*
 * Logs in with an existing auth token plus the shared device details.
 */
namespace ELDANOR.Data.Models.App.Authenticate
{
    public class TokenAuthenticateCommand : AuthenticateCommand
    {
        public string AuthToken { get; set; }
    }
}
