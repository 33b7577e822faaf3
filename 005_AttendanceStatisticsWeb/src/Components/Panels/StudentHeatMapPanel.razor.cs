/*
 * Renders one student's absence percentages as a grid inside a collapsible Panel, with days as
 * columns and lesson start times as rows. Rows from the absence API are pivoted in memory:
 * distinct days become columns, distinct start times become rows, and each cell looks up its
 * matching row to show a percentage, a heat class and a tooltip. Data is fetched on
 * initialization, whenever StateManager raises OnChange, and whenever StudentId, StartDate or
 * EndDate differ from the last values seen. The range sent to the API comes from
 * StateManager.GetDateRange rather than straight from the parameters.
 */
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ELDANOR.Data.Models.Absence;
using static AttendanceStatistics.Web.Managers.StateManager;

namespace AttendanceStatistics.Web.Components.Panels
{
    /// <summary>
    /// Subscribes to StateManager.OnChange during initialization and unsubscribes in Dispose, so
    /// the handler does not outlive the component.
    /// </summary>
    public class StudentHeatMapPanel : ComponentBase, IDisposable
    {
        /// <summary>
        /// Added as a bare attribute to every element, including inside the raw markup strings, so
        /// that styles keyed to the same attribute match elements built in code.
        /// </summary>
        private const string CssScope = "b-u683u89dhn";

        // Parameters
        [Parameter]
        public string Title { get; set; } = "";

        [Parameter]
        public string? StudentId { get; set; }

        [Parameter]
        public DateTime? StartDate { get; set; }

        [Parameter]
        public DateTime? EndDate { get; set; }

        // Injected Services
        [Inject]
        private TranslationService Localizer { get; set; } = null!;

        [Inject]
        private NotificationManager Notify { get; set; } = null!;

        [Inject]
        private StateManager State { get; set; } = null!;

        [Inject]
        private AbsenceApiService Api { get; set; } = null!;

        // State
        private bool isLoading = true;
        /// <summary>
        /// Null before the first successful load; the render treats null and empty alike as an
        /// empty panel, and every helper returns an empty list or null on null.
        /// </summary>
        private List<HeatMapRow>? heatMapData;
        /// <summary>
        /// Last parameter values seen; OnParametersSetAsync compares against these so that it
        /// reloads only when one of them differs.
        /// </summary>
        private string? loadedStudentId;
        private DateTime? loadedStartDate;
        private DateTime? loadedEndDate;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Panel>(0);
            builder.AddComponentParameter(1, "Title", Title);
            builder.AddComponentParameter(2, "Icon", "fa fa-th");
            builder.AddComponentParameter(3, "IsLoading", isLoading);
            builder.AddComponentParameter(4, "LoadingText", Localizer["LoadingHeatMap"]);
            builder.AddComponentParameter(5, "IsEmpty", heatMapData == null || heatMapData.Count == 0);
            builder.AddComponentParameter(6, "EmptyMessage", Localizer["NoDataAvailable"]);
            builder.AddComponentParameter(7, "IsCollapsible", true);
            builder.AddComponentParameter(8, "PersistKey", "student-heat-map");
            // Passed as a delegate, so RenderHeatMap runs during Panel's render and reads
            // heatMapData at that moment.
            builder.AddComponentParameter(9, "ChildContent", (RenderFragment)RenderHeatMap);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds a header row of day labels after a blank corner cell, then one row per time slot
        /// with a label and one cell per day. Header and rows both take their columns from GetDays,
        /// so they line up.
        /// </summary>
        private void RenderHeatMap(RenderTreeBuilder builder)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "heatmap-container");
            builder.AddAttribute(12, CssScope);

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "heatmap-wrapper");
            builder.AddAttribute(15, CssScope);

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "heatmap-header-row");
            builder.AddAttribute(18, CssScope);
            builder.AddMarkupContent(19, $"<div class=\"heatmap-corner-cell\" {CssScope}></div>");
            // Sequence numbers inside the loops stay fixed literals because Blazor diffs by source
            // position; they must not be derived from the loop index.
            foreach (var label in GetDayLabels())
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "heatmap-day-header");
                builder.AddAttribute(22, CssScope);
                builder.AddContent(23, label.ToUpper());
                builder.CloseElement();
            }
            builder.CloseElement();

            foreach (var timeSlot in GetTimeSlots())
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "heatmap-row");
                builder.AddAttribute(26, CssScope);

                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "heatmap-time-label");
                builder.AddAttribute(29, CssScope);
                builder.AddContent(30, timeSlot);
                builder.CloseElement();

                // A day and slot pair with no API row gets a placeholder cell showing "-", so
                // every row has as many cells as the header has days.
                foreach (var day in GetDays())
                {
                    var cell = GetCellData(day, timeSlot);
                    if (cell != null)
                    {
                        builder.OpenElement(31, "div");
                        // The heat class comes from the percentage, and the value is shown with at
                        // most two decimals: 12.5 renders as 12.5% and 7 as 7%.
                        builder.AddAttribute(32, "class", "heatmap-cell " + AbsenceClassification.GetHeatClass(cell.AbsencePercentage));
                        builder.AddAttribute(33, "title", GetCellTooltip(day, timeSlot, cell));
                        builder.AddAttribute(34, CssScope);
                        builder.OpenElement(35, "span");
                        builder.AddAttribute(36, "class", "heatmap-value");
                        builder.AddAttribute(37, CssScope);
                        builder.AddContent(38, cell.AbsencePercentage.ToString("0.##"));
                        builder.AddContent(39, "%");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(40, "div");
                        builder.AddAttribute(41, "class", "heatmap-cell heatmap-cell-empty");
                        builder.AddAttribute(42, "title", GetDayLabel(day) + " " + timeSlot + ": " + Localizer["NoData"]);
                        builder.AddAttribute(43, CssScope);
                        builder.AddMarkupContent(44, $"<span class=\"heatmap-value\" {CssScope}>-</span>");
                        builder.CloseElement();
                    }
                }

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private string GetCellTooltip(int day, string timeSlot, HeatMapRow cell)
        {
            // The int day is cast to DayOfWeek, so 0 is Sunday and 1 is Monday, named in the
            // current culture.
            var dayName = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetDayName((DayOfWeek)day).FirstCharToUpper();
            var tooltip = $"{dayName} - {Localizer["Lesson"]} {timeSlot}\n" +
                          $"{Localizer["NumberOfTeachingMinutes"]}: {cell.Minutes}\n" +
                          $"{Localizer["AbsenceMinutes"]}: {cell.AbsenceMinutes}\n";

            // In lesson mode the minute totals are also listed after conversion by
            // State.FormatAbsenceValue; in other modes only raw minutes appear.
            if (State.CurrentAbsenceDisplayMode == AbsenceDisplayMode.Lessons)
            {
                tooltip += $"{Localizer["NumberOfRegisteredLessons"]}: {State.FormatAbsenceValue(cell.Minutes)}\n" +
                           $"{Localizer["AbsenceLessons"]}: {State.FormatAbsenceValue(cell.AbsenceMinutes)}\n";
            }

            return tooltip + Localizer["AbsenceForThePeriod"] + ": " + cell.AbsencePercentage.ToString("0.##") + "%";
        }

        /// <summary>
        /// The loaded fields are set before the first load, so the OnParametersSetAsync call that
        /// follows initialization sees no change and does not fetch a second time.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            Title = Localizer["AbsencePattern"];
            loadedStudentId = StudentId;
            loadedStartDate = StartDate;
            loadedEndDate = EndDate;
            this.State.OnChange += HandleStateChange;
            HandleStateChange();

        }

        protected override async Task OnParametersSetAsync()
        {
            // Nullable values are compared by value, so a new DateTime with the same ticks does
            // not trigger a reload.
            if (StudentId != loadedStudentId || StartDate != loadedStartDate || EndDate != loadedEndDate)
            {
                loadedStudentId = StudentId;
                loadedStartDate = StartDate;
                loadedEndDate = EndDate;
                await LoadData();
            }
        }
        public void Dispose()
        {
            this.State.OnChange -= HandleStateChange;
        }

        /// <summary>
        /// Used both for the initial fetch and as the OnChange handler; it starts LoadData and
        /// returns without waiting for it to finish.
        /// </summary>
        private async void HandleStateChange()
        {
           LoadData();
        }

        /// <summary>
        /// On failure a notification is shown and heatMapData keeps its previous value. In every
        /// outcome the loading flag is cleared and a re-render is requested.
        /// </summary>
        private async Task LoadData()
        {
            isLoading = true;
            try
            {
                // The returned pair, not StartDate and EndDate directly, bounds the request.
                var (startDate, endDate) = State.GetDateRange("StudentDetail", StartDate, EndDate);
                heatMapData = await Api.GetHeatMapDataAsync(StudentId!, ELDANOR.Common.ObjectTypes.Student, startDate, endDate, true);
            }
            catch (Exception ex)
            {
                this.Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
            }
            finally
            {
                // Runs after both success and failure, so the panel does not stay in the loading
                // state once a fetch has completed.
                isLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Distinct days in ascending order: rows for days 3, 1 and 3 give the columns 1 and then
        /// 3.
        /// </summary>
        private List<int> GetDays()
        {
            if (heatMapData == null) return new List<int>();
            
            return heatMapData
                .Select(r => r.Day)
                .Distinct()
                .OrderBy(d => d)
                .ToList();
        }

        /// <summary>
        /// Null start times become "", which fails TryParse and sorts last via TimeSpan.MaxValue:
        /// "10:15", "" and "08:00" come out as "08:00", "10:15", "".
        /// </summary>
        private List<string> GetTimeSlots()
        {
            if (heatMapData == null) return new List<string>();
            
            return heatMapData
                .Select(r => r.StartTime ?? "")
                .Distinct()
                .OrderBy(t => TimeSpan.TryParse(t, out var ts) ? ts : TimeSpan.MaxValue)
                .ToList();
        }

        private List<string> GetDayLabels()
        {
            return GetDays().Select(d => GetDayLabel(d)).ToList();
        }

        /// <summary>
        /// Headers use the culture's shortest day name, while the tooltip uses the full name.
        /// </summary>
        private string GetDayLabel(int day)
        {
            return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetShortestDayName((DayOfWeek)day);
        }

        /// <summary>
        /// Returns the first row matching both day and start time, so a later duplicate for the
        /// same pair is not shown. Start times are matched as exact strings, so "8:00" and "08:00"
        /// count as different slots.
        /// </summary>
        private HeatMapRow? GetCellData(int day, string timeSlot)
        {
            if (heatMapData == null) return null;
            
            return heatMapData.FirstOrDefault(r => r.Day == day && r.StartTime == timeSlot);
        }
    }
}
