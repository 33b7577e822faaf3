/*
 * Loads a list of student absence records for derived panels through the subclass's FetchAsync,
 * over the date range State resolves for PageContext or DefaultContext. The component subscribes
 * to State.OnChange at initialization and loads once right away. A trigger is skipped while a load
 * is running, when CanLoad is false, or when LoadKey equals the key of the last successful load.
 * The finally block compares keys again, so a change that arrives mid-load causes one more load.
 */
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Components.Panels
{
    /// <summary>
    /// Shared plumbing for the student absence list panels: loading, the
    /// no-recompute guard and the state subscription.
    /// </summary>
    public abstract class StudentAbsencePanelBase : ComponentBase, IDisposable
    {
        [Inject] protected AbsenceApiService Api { get; set; }
        [Inject] protected StateManager State { get; set; }
        [Inject] protected NotificationManager Notify { get; set; }
        [Inject] protected TranslationService Localizer { get; set; }

        [Parameter] public DateTime? StartDate { get; set; }
        [Parameter] public DateTime? EndDate { get; set; }

        /// <summary>
        /// Absence period this instance reports on.
        /// </summary>
        [Parameter] public string PageContext { get; set; }

        /// <summary>Used when <see cref="PageContext"/> is not supplied.</summary>
        protected virtual string DefaultContext => "Activity";

        protected List<AbsenceData> students;
        protected bool isLoading;

        protected abstract bool CanLoad();
        protected abstract Task<List<AbsenceData>> FetchAsync(DateTime start, DateTime end);

        // Last load description, for the no-recompute guard below.
        private string _lastLoadKey;
        /// <summary>
        /// The key combines both dates in round-trip format, the context and State.OnlyActive. Two
        /// triggers with equal keys would fetch the same data, so the second one is skipped.
        /// </summary>
        protected virtual string LoadKey => $"{StartDate:o}|{EndDate:o}|{PageContext}|{State.OnlyActive}";

        protected override async Task OnInitializedAsync()
        {
            State.OnChange += HandleStateChange;
            HandleStateChange();
        }

        public void Dispose()
        {
            State.OnChange -= HandleStateChange;
        }

        private async void HandleStateChange()
        {
            if (isLoading || !CanLoad() || LoadKey == _lastLoadKey)
                return;

            _ = LoadData();
        }

        private async Task LoadData()
        {
            isLoading = true;
            var key = LoadKey;

            try
            {
                var (start, end) = State.GetDateRange(PageContext ?? DefaultContext, StartDate, EndDate);
                var results = await FetchAsync(start, end);
                students = results ?? new List<AbsenceData>();
                // The key is recorded only on success, so after a failure the next state change
                // with the same inputs retries.
                _lastLoadKey = key;
            }
            catch (Exception ex)
            {
                Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
                students = new List<AbsenceData>();
            }
            finally
            {
                isLoading = false;
                StateHasChanged();
                // The inputs changed while the fetch was running. isLoading is now false, so this
                // call can start a fresh load.
                if (LoadKey != key)
                    HandleStateChange();
            }
        }
    }
}
