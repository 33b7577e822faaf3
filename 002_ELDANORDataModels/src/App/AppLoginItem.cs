/*
 * Pairs a login token with the app settings sent alongside it.
 */
namespace ELDANOR.Data.Models.App
{
    public class AppLoginItem
    {
        public string Token { get; set; }

        public AppSettings AppSettings { get; set; }
    }
}
