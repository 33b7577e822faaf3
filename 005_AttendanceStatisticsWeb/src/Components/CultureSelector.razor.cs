/*
 * Lets the user switch the app between Danish and English. Setting currentCultureName starts
 * ChangeCultureAsync, which loads site settings for the chosen culture and copies their language
 * settings into the shared state. It then stores the culture through CultureManager, updates
 * TranslationService and reloads the current page. OnInitializedAsync first syncs the selection
 * with the stored culture.
 */
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using System.Globalization;

namespace AttendanceStatistics.Web.Components;
public partial class CultureSelector : ComponentBase
{
    #region Public Properties

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;
    [Inject]
    private AbsenceApiService Api { get; set; } = default!;
    [Inject]
    private StateManager State { get; set; } = default!;
    [Inject]
    private TranslationService Localizer { get; set; } = default!;
    [Inject]
    private TranslationService TranslationService { get; set; } = default!;
    [Inject]
    private CultureManager CultureManager { get; set; } = default!;

    private List<CultureInfo> cultures = new()
    {
        new CultureInfo("da-DK"),
        new CultureInfo("en-US")
    };

    private string _currentCultureName = "da-DK";
    private string currentCultureName
    {
        get => _currentCultureName;
        set
        {
            if (_currentCultureName != value)
            {
                _currentCultureName = value;
                // The task is discarded, so the setter returns before the change completes, and an
                // unchanged value starts nothing.
                _ = ChangeCultureAsync(value);
            }
        }
    }
    #endregion
    protected override async Task OnInitializedAsync()
    {
        // Get current culture from the culture manager
        var currentCulture = await CultureManager.GetCurrentCultureAsync();
        // Assigns the backing field rather than the property, so startup sync does not trigger a
        // culture change and page reload.
        _currentCultureName = currentCulture.Name;
    }

    private async Task ChangeCultureAsync(string cultureName)
    {
        var settings = await Api.GetSiteSettingsAsync(cultureName);
        State.SiteSettings.languageSettings = settings.languageSettings;
        await CultureManager.SetCultureAsync(cultureName);
        TranslationService.SetCulture(cultureName);
        // forceLoad reloads the whole app so every component renders in the new culture.
        Navigation.NavigateTo(Navigation.Uri, forceLoad: true);
    }

    private string GetFlag(string? cultureName)
    {
        // Any culture other than the two listed, including null, gets the fallback flag.
        return cultureName switch
        {
            "da-DK" => "https://flagcdn.com/w40/dk.png",
            "en-US" => "https://flagcdn.com/w40/us.png",
            _ => "https://flagcdn.com/w40/un.png"
        };
    }

    private string GetShortName(string? cultureName)
    {
        return cultureName switch
        {
            "da-DK" => "Dansk",
            "en-US" => "English",
            _ => "Language"
        };
    }
}
