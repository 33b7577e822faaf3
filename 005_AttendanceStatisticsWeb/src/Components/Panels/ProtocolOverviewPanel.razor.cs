/*
 * Shows an activity's attendance protocol as one grid per week. On init the component subscribes
 * to the shared state's change event and loads once right away, then reloads whenever that event
 * fires. LoadData fetches rows for the resolved date range and groups them by year and week. The
 * render helpers then derive each week's lesson columns, student rows and cell statuses from those
 * groups. A version counter lets only the newest load update the view, and Dispose removes the
 * subscription.
 */
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using ELDANOR.Common.Absence;
using ELDANOR.Data.Models;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Components.Panels
{
    public partial class ProtocolOverviewPanel : ComponentBase, IDisposable
    {
        /// <summary>
        /// While this is null, empty or whitespace, no load is started.
        /// </summary>
        [Parameter]
        public string ActivityId { get; set; }

        /// <summary>
        /// This parameter contains the start date if start is overridden from parent page
        /// </summary>
        [Parameter]
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// This parameter contains the end date if end is overridden from parent page
        /// </summary>
        [Parameter]
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// This is the context from where the date range should be retrieved (e.g. "Activity")
        /// </summary>
        [Parameter]
        public string PageContext { get; set; }

        [Inject]
        private TranslationService Localizer { get; set; }

        [Inject]
        private NotificationManager Notify { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private StateManager State { get; set; }

        [Inject]
        private AbsenceApiService Api { get; set; }

        /// <summary>
        /// Stays null until the first load finishes without error.
        /// </summary>
        private List<ProtocolRow> protocolRows;
        /// <summary>
        /// Ordered by year, then week, so week 52 of one year comes before week 1 of the next.
        /// </summary>
        private IEnumerable<IGrouping<(int Year, int Week), ProtocolRow>> groupedByWeek;
        private bool isLoading = false;
        /// <summary>
        /// Raised by each load; only the load holding the latest value may apply results or clear
        /// isLoading.
        /// </summary>
        private int loadVersion;

        // --- Lifecycle ---

        protected override async Task OnInitializedAsync()
        {
            State.OnChange += HandleStateChange;
            // Loads immediately instead of waiting for the first state change.
            HandleStateChange();
        }

        public void Dispose()
        {
            State.OnChange -= HandleStateChange;
        }

        private async void HandleStateChange()
        {
            if (string.IsNullOrWhiteSpace(ActivityId)) return;
            // Started without awaiting; LoadData catches its own exceptions.
            _ = LoadData();
        }

        // --- Data loading ---

        private async Task LoadData()
        {
            // Example: loads 1 and 2 overlap; if load 1 returns after load 2 began, it exits early
            // and its finally block skips the update.
            var version = ++loadVersion;
            isLoading = true;
            try
            {
                // A null PageContext falls back to "Activity"; the explicit dates are passed on
                // unchanged.
                var (start, end) = State.GetDateRange(PageContext ?? "Activity", StartDate, EndDate);
                var result = await Api.GetActivityProtocolAsync(ActivityId, start, end);
                if (version != loadVersion) return;

                // A null result becomes an empty list, so the grouping is empty rather than null.
                protocolRows = result ?? new List<ProtocolRow>();

                groupedByWeek = protocolRows
                    .GroupBy(r => (r.year, r.weekNumber))
                    .OrderBy(g => g.Key.year)
                    .ThenBy(g => g.Key.weekNumber);
            }
            catch (Exception ex)
            {
                // On failure the rows from the previous successful load stay shown.
                Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
            }
            finally
            {
                if (version == loadVersion)
                {
                    isLoading = false;
                    StateHasChanged();
                }
            }
        }

        // --- Render helpers ---

        private IEnumerable<(DateTime Date, int LessonNumber)> GetLessonSlots(IGrouping<(int Year, int Week), ProtocolRow> weekGroup)
        {
            // Distinct merges the rows of different students that share a date and lesson into one
            // column.
            return weekGroup
                .Select(r => (Date: r.startDate.Date, LessonNumber: r.lessonNumber))
                .Distinct()
                .OrderBy(s => s.Date)
                .ThenBy(s => s.LessonNumber);
        }

        private IEnumerable<(string Login, string StudentName)> GetStudentsInWeek(IGrouping<(int Year, int Week), ProtocolRow> weekGroup)
        {
            // Rows with the same login and name collapse into one student row.
            return weekGroup
                .Select(r => (Login: r?.login, StudentName: r?.studentname))
                .Distinct()
                .OrderBy(s => s.StudentName);
        }

        private AbsenceCodes GetCellStatus(IGrouping<(int Year, int Week), ProtocolRow> weekGroup, string login, DateTime date, int lesson)
        {
            // Takes the first matching row; when no row matches, the status is None.
            var row = weekGroup.FirstOrDefault(r => r.login == login && r.startDate.Date == date && r.lessonNumber == lesson);
            return row?.status ?? AbsenceCodes.None;
        }
    }
}
