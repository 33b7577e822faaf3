/*
 * Loads one student's absence record for a date range and turns its minute totals into display
 * figures. A load starts at initialization, on every State change, and from OnParametersSet when
 * StudentId differs from the last id seen. Each load clears the error, fetches the record,
 * computes percentages of total minutes, whole days absent and a late count, then re-renders in
 * the finally block. Dispose unsubscribes from State.
 */
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Components.Panels
{
    public partial class StudentAbsencePanel : ComponentBase, IDisposable
    {
        private bool isLoading = false;
        private AbsenceData? absenceRecord;
        private string? errorMessage;

        /// <summary>
        /// Number of minutes in a standard school day for calculation purposes
        /// </summary>
        private const int MinutesPerSchoolDay = 8 * 60; // 480 minutes

        /// <summary>
        /// Number of minutes counted per late incident for calculation purposes
        /// </summary>
        private const int MinutesPerLateIncident = 15;

        private double absencePercent = 0;
        private double totalAbsenceMinutes = 0;
        private int daysAbsent = 0;
        private double legalAbsence = 0;
        private double illegalAbsence = 0;
        private int lateCount = 0;
        private bool _showCalculations = true;
        /// <summary>
        /// Initialization runs before the first OnParametersSet and has already loaded, so this
        /// flag keeps that first parameter pass from loading a second time.
        /// </summary>
        private bool _parametersInitialized = false;
        private string? _lastStudentId;

        [Inject]
        private TranslationService Localizer { get; set; } = default!;

        [Inject]
        private NotificationManager Notify { get; set; } = default!;

        [Inject]
        private StateManager State { get; set; } = default!;

        [Inject]
        private AbsenceApiService Api { get; set; } = default!;

        [Parameter]
        public string StudentId { get; set; } = null!;

        [Parameter]
        public DateTime? StartDate { get; set; } = null;

        [Parameter]
        public DateTime? EndDate { get; set; } = null;

        protected override async Task OnInitializedAsync()
        {
            State.OnChange += HandleStateChange;
            HandleStateChange();
        }

        protected override void OnParametersSet()
        {
            // Only a change of StudentId reloads here; new StartDate or EndDate values alone do
            // not.
            if (_parametersInitialized && _lastStudentId != StudentId)
            {
                HandleStateChange();
            }
            _parametersInitialized = true;
            _lastStudentId = StudentId;
        }

        public void Dispose()
        {
            State.OnChange -= HandleStateChange;
        }

        private async void HandleStateChange()
        {
            if (string.IsNullOrWhiteSpace(StudentId)) return;
            LoadData();
        }

        private async Task LoadData()
        {
            isLoading = true;
            errorMessage = null;

            try
            {
                // The range comes from the state manager under the "StudentDetail" key, given the
                // optional StartDate and EndDate parameters.
                var (startDate, endDate) = State.GetDateRange("StudentDetail", StartDate, EndDate);

                absenceRecord = await Api.GetStudentAbsenceAsync(StudentId, startDate, endDate);

                var illegal = absenceRecord.Illegal;
                var late = absenceRecord.Late;
                var legal = absenceRecord.Legal;
                var total = absenceRecord.TotalMinutes;

                // Late minutes count toward total absence, so absencePercent includes lateness
                // while the legal and illegal percentages do not.
                var absenceTotal = illegal + late + legal;

                totalAbsenceMinutes = absenceTotal;

                // A zero or negative total sets every percentage to 0 and avoids dividing by it.
                // Example: illegal 60, late 30, legal 150 and total 2400 give absenceTotal 240,
                // absencePercent 10, legalAbsence 6.25 and illegalAbsence 2.5.
                if (total > 0)
                {
                    absencePercent = ((double)absenceTotal / total) * 100;
                    legalAbsence = ((double)legal / total) * 100;
                    illegalAbsence = ((double)illegal / total) * 100;
                }
                else
                {
                    absencePercent = 0;
                    legalAbsence = 0;
                    illegalAbsence = 0;
                }

                // Integer division drops the remainder, so 1000 minutes divided by 480 gives 2
                // days.
                daysAbsent = absenceTotal / MinutesPerSchoolDay;
                // 40 late minutes divided by 15 gives 2 incidents.
                lateCount = late / MinutesPerLateIncident;
            }
            catch (Exception ex)
            {
                Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
                // The computed figures keep their previous values when a load fails; only the
                // error message changes.
                errorMessage = ex.Message;
            }
            finally
            {
                isLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Toggles between showing calculations or just absence
        /// </summary>
        private void SetShowCalculations(bool show)
        {
            _showCalculations = show;
        }
    }
}
