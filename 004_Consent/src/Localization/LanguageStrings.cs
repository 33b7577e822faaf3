using System.Globalization;
using System.Resources;

namespace ConsentModule.Localization
{
    // The texts shared by all pages (ConsentModule.Localization.LanguageStrings.resx). IStringLocalizer<LanguageStrings>
    // reads the same resource; the static properties serve ErrorMessageResourceType.
    public class LanguageStrings
    {
        private static readonly ResourceManager resourceManager = new ResourceManager(typeof(LanguageStrings).FullName, typeof(LanguageStrings).Assembly);

        public static string missingentry => resourceManager.GetString("missingentry", CultureInfo.CurrentUICulture);
    }
}
