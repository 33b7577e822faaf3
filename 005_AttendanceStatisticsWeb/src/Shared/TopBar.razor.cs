/*
 * Code-behind for the top bar Razor component. On initialization it does nothing when the user's
 * access level is unknown. Otherwise it subscribes to the shared state's change event so the bar
 * re-renders, then loads today's sick count. The refresh action invalidates the API cache, pauses
 * briefly, and then raises the shared state change. Dispose removes the subscription if one was
 * made.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;

namespace AttendanceStatistics.Web.Shared
{
    /// <summary>
    /// Top application bar with logo, culture selector, and user info
    /// </summary>
    public partial class TopBar : ComponentBase, IDisposable
    {
        [Inject] private TranslationService Localizer { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        [Inject] private Services.AbsenceApiService Api { get; set; } = null!;
        [Inject] private UserAccessManager Uam { get; set; } = null!;
        [Inject] private StateManager State { get; set; } = null!;

        private bool _showPreferences;
        private bool _isRefreshing;
        private int todaySickCount = 0;
        /// <summary>
        /// Kept so that Dispose can unsubscribe the same delegate instance; it stays null when
        /// initialization returned early.
        /// </summary>
        private Action? _stateChangeHandler;

        protected override async Task OnInitializedAsync()
        {
            if (Uam.UserAccessLevel == ELDANOR.Common.Absence.AccessLevel.Unknown)
            {
                // Neither the subscription nor the count fetch happens here, so todaySickCount
                // stays 0.
                return;
            }

            // Re-render whenever the shared state changes
            _stateChangeHandler = () => InvokeAsync(StateHasChanged);
            State.OnChange += _stateChangeHandler;

            try
            {
                todaySickCount = await Api.GetTodaySickCountAsync();
            }
            catch (Exception)
            {
                // Silently fail - badge won't show
            }
        }

        private void TogglePreferences()
        {
            _showPreferences = !_showPreferences;
        }

        private async Task RefreshDataAsync()
        {
            _isRefreshing = true;
            try
            {
                Api.InvalidateCache("");
                await Task.Delay(300);
                State.NotifyStateChanged();
            }
            finally
            {
                // The finally block clears the flag even if cache invalidation or notification
                // throws.
                _isRefreshing = false;
            }
        }

        public void Dispose()
        {
            if (_stateChangeHandler != null)
                State.OnChange -= _stateChangeHandler;
        }
    }
}
