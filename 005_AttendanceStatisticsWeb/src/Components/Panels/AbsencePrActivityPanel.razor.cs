/*
 * Loads one student's absence per activity for a date range and shows it sorted, reloading
 * whenever the shared state manager raises its change event. The handler is subscribed during
 * initialization and removed on dispose. Each load takes a new version number, so only the most
 * recent request may store data, clear the loading flag and re-render.
 */
using ELDANOR.Common.Absence;
using ELDANOR.Data.Models.Absence.Students;

using Microsoft.AspNetCore.Components;

using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;

namespace AttendanceStatistics.Web.Components.Panels
{
    public partial class AbsencePrActivityPanel : ComponentBase, IDisposable
    {
        [Inject]
        private TranslationService Localizer { get; set; }

        [Inject]
        private NotificationManager Notify { get; set; }

        [Inject]
        private StateManager State { get; set; }

        [Inject]
        private AbsenceApiService Api { get; set; }

        [Inject]
        private UserAccessManager UserAccess { get; set; }

        [Parameter]
        public string Title { get; set; } = "";

        [Parameter]
        public string StudentId { get; set; }

        [Parameter]
        public DateTime? StartDate { get; set; }

        [Parameter]
        public DateTime? EndDate { get; set; }

        private List<StudentAbsencePrActivity> absenceData;
        private bool isLoading = true;
        private int loadVersion;

        protected override async Task OnInitializedAsync()
        {
            // Replaces any title passed in as a parameter with the localized text.
            Title = Localizer["AbsencePerActivity"];

            State.OnChange += HandleStateChange;
            HandleStateChange();
        }

        public void Dispose()
        {
            // Detaches the handler so later state changes no longer trigger loads for this
            // component.
            State.OnChange -= HandleStateChange;
        }

        private async void HandleStateChange()
        {
            LoadData();
        }

        private async Task LoadData()
        {
            // With no student id nothing is fetched and the loading flag stays true.
            if (string.IsNullOrWhiteSpace(StudentId))
                return;

            // If load 1 finishes after load 2 started, 1 differs from the current 2, so its result
            // is dropped.
            var version = ++loadVersion;
            isLoading = true;
            try
            {
                var (startDate, endDate) = State.GetDateRange("StudentDetail", StartDate, EndDate);
                var data = await Api.GetStudentAbsencePrActivityAsync(StudentId, startDate, endDate, true);
                if (version != loadVersion)
                    return;
                // Highest absence percentage first.
                absenceData = data.OrderByDescending(a => a.AbsencePercent).ToList();
            }
            catch (Exception ex)
            {
                Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
            }
            finally
            {
                // A superseded load leaves the flag and rendering to the newer one.
                if (version == loadVersion)
                {
                    isLoading = false;
                    StateHasChanged();
                }
            }
        }
    }
}
