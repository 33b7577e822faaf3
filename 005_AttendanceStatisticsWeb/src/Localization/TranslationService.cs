/*
 * Looks up localized UI text by key for the current culture. It prefers overrides fetched from the
 * API and falls back to the embedded resource file. Lookups see overrides only after
 * InitializeAsync has run. SetCulture swaps the culture under a lock, sets it as the default for
 * new threads, and raises both its own change event and the state's notification. Missing keys
 * come back as the key wrapped in braces.
 */
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading;
using ELDANOR.Common;
using ELDANOR.Data.Models.Localization;

namespace AttendanceStatistics.Web.Localization
{
    public class TranslationService
    {
        private readonly AbsenceApiService Api;
        private readonly StateManager         State;
        private List<Translation>             TranslationOverrides;
        public CultureInfo                    _currentCulture;
        private readonly Lock                 _cultureLock;

        public TranslationService(AbsenceApiService Api, StateManager State)
        {
            this.Api             = Api;
            this.State           = State;
            TranslationOverrides = new List<Translation>();
            // Danish is the culture in use until SetCulture is called.
            _currentCulture      = CultureInfo.CreateSpecificCulture("da-DK");
            _cultureLock         = new Lock();
        }

        public event Action? OnTranslationChanged;

        public async Task InitializeAsync()
        {
            TranslationOverrides = await Api.GetTranslations();
        }

        public void SetCulture(string cultureName)
        {
            CultureInfo newCulture = new CultureInfo(cultureName);
            using (_cultureLock.EnterScope())
            {
                _currentCulture = newCulture;
            }
            
            CultureInfo.DefaultThreadCurrentCulture   = newCulture;
            CultureInfo.DefaultThreadCurrentUICulture = newCulture;
            OnTranslationChanged?.Invoke();
            State.NotifyStateChanged();
        }

        private static CultureInfo GetCultureInfo(LanguageCodes LanguageCode)
        {
            // The enum member name becomes a culture name by replacing underscores with hyphens. A
            // value with no defined name falls back to en-US.
            string? culturecode = Enum.GetName(LanguageCode);
            if (culturecode is null)
                return CultureInfo.CreateSpecificCulture("en-US");
            
            return new CultureInfo(culturecode.Replace("_", "-"));
        }

        /// <summary>
        /// Components use this indexer. FormatArgs fill numbered placeholders, so text "{0} of {1}"
        /// with ["3","5"] gives "3 of 5".
        /// </summary>
        public string this[
          string              key,
          List<string>? FormatArgs  = null ] => GetTranslationText(key, FormatArgs);

        private string GetTranslationText( string key,
                                           List<string>? FormatArgs = null,
                                           LanguageCodes? languageCodes = null)
        {
            CultureInfo? selectedCulture = _currentCulture;
            
            if (languageCodes is not null)
            {
                selectedCulture = GetCultureInfo((LanguageCodes)languageCodes);
            }
            
            if (selectedCulture is null || string.IsNullOrWhiteSpace(selectedCulture.Name))
                selectedCulture = CultureInfo.CreateSpecificCulture("en-US");
            
            // The override set is matched to the culture by name, ignoring case. It wins over the
            // resources only when it holds the key.
            var overrideTranslation = TranslationOverrides.FirstOrDefault(t => t.Culture.Equals(selectedCulture.Name, StringComparison.OrdinalIgnoreCase));
            if (overrideTranslation is not null && overrideTranslation.Entries.TryGetValue(key, out var value))
            {
                for (int i = 0; FormatArgs is not null && i < FormatArgs.Count; i++)
                    value = value?.Replace("{" + i.ToString() + "}", FormatArgs[i]);
                return value ?? "{" + key + "}";
            }
            
            // tryParents lets the ResourceManager fall back from a specific culture to its neutral
            // parent and then to the invariant resources.
            string? text = Localizations.GetResourceSet(selectedCulture, createIfNotExists: true, tryParents: true)?.GetString(key);
            
            for (int i = 0; FormatArgs is not null && i < FormatArgs.Count; i++)
                text = text?.Replace("{" + i.ToString() + "}", FormatArgs[i]);

            // A missing key returns "{key}" so that untranslated text stays visible in the UI.
            return text ?? "{" + key + "}";
        }
        private static readonly ResourceManager Localizations = new ResourceManager(
            "AttendanceStatistics.Web.Resources.SharedResources", 
            typeof(Resources.SharedResources).Assembly);
    }
}
