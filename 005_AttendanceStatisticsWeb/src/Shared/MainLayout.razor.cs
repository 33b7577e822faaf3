/*
 * Supplies MainLayout's injected services and lifecycle. On initialization it subscribes one
 * shared re-render handler to state, translation and culture changes, plus a session-expiry
 * handler. Dispose removes those same subscriptions so the services hold no reference to a
 * discarded layout.
 */
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace AttendanceStatistics.Web.Shared;

public partial class MainLayout : LayoutComponentBase, IDisposable
{
    [Inject] public NotificationManager Notify { get; set; } = default!;
    [Inject] private TranslationService Localizer { get; set; } = default!;
    [Inject] public StateManager State { get; set; } = default!;
    [Inject] public UserAccessManager Uam { get; set; } = default!;
    [Inject] public SessionManager SessionManager { get; set; } = default!;
    [Inject] public NavigationManager Navigation { get; set; } = default!;
    [Inject] public TranslationService TranslationService { get; set; } = default!;
    [Inject] public CultureManager CultureMgr { get; set; } = default!;

    private bool showSessionExpiredDialog = false;
    private ErrorBoundary? _errorBoundary;
    private Action? _stateChangeHandler;

    private void RecoverFromError()
    {
        _errorBoundary?.Recover();
    }

    protected override void OnInitialized()
    {
        // The delegate is kept in a field so Dispose can unsubscribe the identical instance.
        // InvokeAsync moves StateHasChanged onto the renderer's dispatcher in case the events fire
        // on another thread.
        _stateChangeHandler = () => InvokeAsync(StateHasChanged);
        State.OnChange += _stateChangeHandler;
        TranslationService.OnTranslationChanged += _stateChangeHandler;
        CultureMgr.OnCultureChange += _stateChangeHandler;
        SessionManager.OnSessionExpired += HandleSessionExpired;
        // Reads the expiry state once at startup so that a session which expired before this
        // subscription still shows the dialog.
        showSessionExpiredDialog = SessionManager.IsSessionExpired();
    }

    private async Task HandleSessionExpired()
    {
        // Capture the current URL before navigation
        var currentUrl = Navigation.Uri;
        // The stored URL is what BuildSiteWrapper passes to the dialog as ReturnUrl through
        // GetReturnUrl.
        SessionManager.SetReturnUrl(currentUrl);

        // Show session expired dialog
        showSessionExpiredDialog = true;
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // The handler is null only if OnInitialized never ran, in which case nothing was
        // subscribed to these three events.
        if (_stateChangeHandler != null)
        {
            State.OnChange -= _stateChangeHandler;
            TranslationService.OnTranslationChanged -= _stateChangeHandler;
            CultureMgr.OnCultureChange -= _stateChangeHandler;
        }
        SessionManager.OnSessionExpired -= HandleSessionExpired;
    }
}
