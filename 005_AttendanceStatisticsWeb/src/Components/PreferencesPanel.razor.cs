using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using Microsoft.AspNetCore.Components;

namespace AttendanceStatistics.Web.Components;

/// <summary>
/// Component for displaying preference controls with consistent styling and behavior.
/// </summary>
public partial class PreferencesPanel : ComponentBase
{

    #region Public Properties

    [Inject] private TranslationService Localizer { get; set; } = default!;

    [Inject] private NotificationManager Notify { get; set; } = default!;
    [Inject] private StateManager State { get; set; } = default!;

    #endregion
    #region Parameters

    /// <summary>
    /// If true, renders without the wrapping Panel component (for embedding in other Panels)
    /// </summary>
    [Parameter]
    public bool IsEmbedded { get; set; } = false;

    #endregion
    /// <summary>
    /// The success notice appears only after saving completes. If saving throws, the exception
    /// propagates and no notice is shown.
    /// </summary>
    private async Task SavePreferences()
    {
        await State.SavePreferencesAsync();
        Notify.ShowSuccessNotification(Localizer["PreferencesSaved"]);
    }

    /// <summary>
    /// Same rule as saving: the notice follows only a completed reset.
    /// </summary>
    private async Task ClearPreferences()
    {
        await State.ClearAllPreferencesAsync();
        Notify.ShowSuccessNotification(Localizer["PreferencesReset"]);
    }
}
