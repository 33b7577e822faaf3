/*
 * Lists one student's SMS messages for the globally selected date interval and reloads them
 * whenever the shared state manager reports a change. Initialization subscribes to State.OnChange
 * and loads once straight away, and Dispose removes that subscription. Each load sets a loading
 * flag and re-renders, fetches the messages through the API service, then clears the flag;
 * failures become localized error notifications. Sending is left to the parent through a callback.
 */
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Components.Panels
{
    public partial class SmsTablePanel : IDisposable
    {
        [Inject]
        NotificationManager Notify { get; set; } = default!;

        [Inject]
        StateManager State { get; set; } = default!;

        [Inject]
        AbsenceApiService Api { get; set; } = default!;

        [Inject]
        TranslationService Localizer { get; set; } = default!;

        [Parameter]
        public string StudentId { get; set; } = "";

        [Parameter]
        public EventCallback OnSendSms { get; set; }

        List<SmsMessage>? Messages { get; set; }

        private bool IsLoading { get; set; } = false;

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
            // A blank student id skips loading, so Messages stays null until the parent supplies a
            // real id.
            if (string.IsNullOrWhiteSpace(StudentId)) return;
            LoadData();
        }

        private async Task LoadData()
        {
            try
            {
                // Reads the interval stored under the "Global" key, or the manager's default when
                // none is selected.
                var interval = State.GetSelectedIntervalOrDefault("Global");

                IsLoading = true;
                StateHasChanged();

                Messages = await Api.GetStudentSmsAsync(StudentId, interval.FromDate, interval.ToDate);

                IsLoading = false;
                StateHasChanged();
            }
            catch (UnauthorizedAccessException)
            {
                Notify.ShowErrorNotification(Localizer["UnauthorizedAccess"]);
            }
            catch (Exception ex)
            {
                Notify.ShowErrorNotification(Localizer["ErrorLoadingOverview"], ex);
            }
            finally
            {
                // Runs on success and failure alike, so the loading indicator is cleared even when
                // the fetch throws.
                IsLoading = false;
                StateHasChanged();
            }
        }

        private async Task HandleSendSms()
        {
            // The panel sends nothing itself; the parent's callback decides what happens.
            await OnSendSms.InvokeAsync();
        }
    }
}
