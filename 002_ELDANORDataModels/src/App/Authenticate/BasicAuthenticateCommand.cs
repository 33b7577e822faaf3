/*
 * Logs in with a username and password plus the shared device details.
 */
namespace ELDANOR.Data.Models.App.Authenticate
{
    public class BasicAuthenticateCommand : AuthenticateCommand
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
