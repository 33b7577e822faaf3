/*
 * Holds the app's primary and secondary colour strings.
 */
namespace ELDANOR.Data.Models.App
{
    public class AppTheme
    {
        public string ColorPrimary { get; set; }
        public string ColorSecondary { get; set; }
    }
}
