/*
 * Loads the school's missing registrations for a date range through the API and reloads them each
 * time the shared state manager raises its change event. Initialization subscribes and loads once,
 * and Dispose unsubscribes. Each load takes a new version number, so only the most recent request
 * stores its result, clears the loading flag and re-renders.
 */
using AttendanceStatistics.Web.Extensions;
using Microsoft.AspNetCore.Components;

namespace AttendanceStatistics.Web.Components.Panels
{
    public partial class HeadmasterMissingRegPanel : ComponentBase, IDisposable
    {
        [Parameter] public bool ShowNames { get; set; } = true;
        [Parameter] public bool ShowProtocolLink { get; set; } = true;
        [Parameter] public DateTime? StartDate { get; set; }
        [Parameter] public DateTime? EndDate { get; set; }
        [Parameter] public string? PageContext { get; set; }

        [Inject] private AttendanceStatistics.Web.Localization.TranslationService Localizer { get; set; } = default!;
        [Inject] private AttendanceStatistics.Web.Managers.NotificationManager Notify { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private AttendanceStatistics.Web.Managers.StateManager State { get; set; } = default!;
        [Inject] private AttendanceStatistics.Web.Services.AbsenceApiService Api { get; set; } = default!;

        private List<ELDANOR.Data.Models.Absence.MissingRegistration>? _registrations;
        private bool isLoading = false;
        /// <summary>
        /// Incremented at the start of every load, so a finished request can tell whether a newer
        /// one has started since.
        /// </summary>
        private int loadVersion;

        protected override async Task OnInitializedAsync()
        {
            State.OnChange += HandleStateChange;
            // Triggers the first load directly rather than waiting for a state change.
            HandleStateChange();
        }

        public void Dispose()
        {
            // Detaches the handler so the state manager no longer calls into this component after
            // disposal.
            State.OnChange -= HandleStateChange;
        }

        private async void HandleStateChange()
        {
            _ = LoadData(); // Fire and forget - UI will update via StateHasChanged in LoadData
        }

        private async Task LoadData()
        {
            var version = ++loadVersion;
            isLoading = true;
            try
            {
                // A null PageContext falls back to "Headmaster" when the state manager resolves
                // the range.
                var (start, end) = State.GetDateRange(PageContext ?? "Headmaster", StartDate, EndDate);

                var result = await Api.GetSchoolMissingRegistrationsAsync(start, end);
                // Example: loads 1 and 2 overlap; when load 1 returns, loadVersion is 2, so its
                // result is dropped.
                if (version != loadVersion)
                    return;
                _registrations = result;
            }
            catch (Exception ex)
            {
                Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
            }
            finally
            {
                // A superseded load leaves the flag set, because the newer load will clear it and
                // re-render.
                if (version == loadVersion)
                {
                    isLoading = false;
                    StateHasChanged();
                }
            }
        }
    }
}
