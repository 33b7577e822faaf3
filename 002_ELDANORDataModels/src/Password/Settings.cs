/*
 * Password settings with a policy description that defaults to an empty string.
 */
namespace ELDANOR.Data.Models.Password
{
    public class Settings
    {
        public string ResetPasswordPolicyDescription { get; set; } = "";
    }
}
