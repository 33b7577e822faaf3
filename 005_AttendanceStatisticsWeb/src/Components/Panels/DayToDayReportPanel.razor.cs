/*
 * Renders a collapsible panel holding a virtual-scrolling grid of students: a name column plus one
 * column per calendar day found in the loaded data, where each day cell shows that student's
 * absence minutes, styled by their share of the available minutes. Loading is driven by
 * StateManager. The component subscribes during initialization, loads once at that point, and
 * reloads on every OnChange until Dispose unsubscribes. Each load resolves the date range, fetches
 * student-day records from AbsenceApiService and rebuilds the date columns from them. A version
 * counter ensures that only the most recent request replaces the data or clears the loading flag.
 */
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Telerik.Blazor;
using Telerik.Blazor.Components;

using ELDANOR.Data.Models.Absence.Students;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AttendanceStatistics.Web.Components.Panels
{
    /// Day-to-day absence report panel that displays students with their daily absence data.
    public class DayToDayReportPanel : ComponentBase, IDisposable
    {
        /// <summary>
        /// Added as an attribute to the elements rendered here. The same text is also hard-coded
        /// inside the markup strings in RenderDayCell, so both places must change together.
        /// </summary>
        private const string ScopeAttribute = "b-prtbboijl4";

        [Parameter]
        public string ActivityId { get; set; } = null!;

        [Parameter]
        public DateTime? StartDate { get; set; }

        [Parameter]
        public DateTime? EndDate { get; set; }

        [Inject]
        private TranslationService Localizer { get; set; } = null!;

        [Inject]
        private NotificationManager Notify { get; set; } = null!;

        [Inject]
        private NavigationManager Navigation { get; set; } = null!;

        [Inject]
        private StateManager State { get; set; } = null!;

        [Inject]
        private AbsenceApiService Api { get; set; } = null!;

        /// <summary>
        /// Starts empty so the panel reports IsEmpty before the first load. It is replaced as a
        /// whole on each successful load and left unchanged when a load throws.
        /// </summary>
        private List<StudentAbsenceDaysInfo> studentDays = new();
        /// <summary>
        /// Null until a load succeeds, so RenderColumns then emits only the name column. Afterwards
        /// it holds distinct dates with the time part removed, in ascending order.
        /// </summary>
        private List<DateTime> dateColumns = null!;
        private bool isLoading;
        /// <summary>
        /// Incremented at the start of each load. A load whose captured value no longer matches has
        /// been superseded, so it must not replace the data or clear the loading flag.
        /// </summary>
        private int loadVersion;

        /// <summary>
        /// The integer arguments are Blazor sequence numbers, which the diffing relies on. Each
        /// call site must keep its own fixed value; they need not be contiguous.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Panel>(0);
            builder.AddComponentParameter(1, "Title", Localizer["DayToDayReport"]);
            builder.AddComponentParameter(2, "IsLoading", isLoading);
            builder.AddComponentParameter(3, "LoadingText", Localizer["LoadingData"]);
            builder.AddComponentParameter(4, "IsEmpty", studentDays == null || !studentDays.Any());
            builder.AddComponentParameter(5, "EmptyMessage", Localizer["NoDataAvailable"]);
            builder.AddComponentParameter(6, "IsCollapsible", true);
            builder.AddComponentParameter(7, "PersistKey", "day-to-day-report");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderContent);
            builder.CloseComponent();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "day-to-day-grid-wrapper scrollable-grid");
            builder.AddAttribute(11, ScopeAttribute);
            builder.OpenComponent<TelerikGrid<StudentAbsenceDaysInfo>>(12);
            builder.AddComponentParameter(13, "Data", studentDays);
            // Paging is off and rows are virtualized, so the grid works from the fixed RowHeight
            // and Height set here.
            builder.AddComponentParameter(14, "ScrollMode", GridScrollMode.Virtual);
            builder.AddComponentParameter(15, "RowHeight", 40m);
            builder.AddComponentParameter(16, "Pageable", false);
            builder.AddComponentParameter(17, "Sortable", true);
            builder.AddComponentParameter(18, "FilterMode", GridFilterMode.FilterMenu);
            builder.AddComponentParameter(19, "Height", "500px");
            builder.AddComponentParameter(20, "GridColumns", (RenderFragment)RenderColumns);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "panel-footer");
            builder.AddAttribute(50, ScopeAttribute);
            builder.OpenElement(51, "small");
            builder.AddAttribute(52, "class", "text-muted");
            builder.AddAttribute(53, ScopeAttribute);
            builder.AddContent(54, Localizer["TotalStudentsShown"]);
            builder.AddContent(55, ": ");
            // Shows the size of the whole loaded list, not the number of rows left after grid
            // filtering.
            builder.AddContent(56, studentDays?.Count ?? 0);
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<GridColumn>(21);
            builder.AddComponentParameter(22, "Title", Localizer["Name"]);
            builder.AddComponentParameter(23, "Width", "220px");
            // The template receives the row item typed as object, and RenderNameCell casts it
            // back.
            builder.AddAttribute(24, "Template", (RenderFragment<object>)(context => cell => RenderNameCell(cell, context)));
            builder.CloseComponent();

            if (dateColumns != null)
            {
                foreach (DateTime column in dateColumns)
                {
                    // Each column's template closure uses its own date through this local.
                    DateTime capturedDate = column;
                    // Sequence numbers 35 to 39 repeat for every date column, which Blazor accepts
                    // for content emitted in a loop.
                    builder.OpenComponent<GridColumn>(35);
                    // Header shows two-digit day then two-digit month; in .NET the slash becomes
                    // the current culture's date separator.
                    builder.AddComponentParameter(36, "Title", capturedDate.ToString("dd/MM"));
                    builder.AddComponentParameter(37, "Width", "80px");
                    builder.AddComponentParameter(38, "TextAlign", (ColumnTextAlign?)ColumnTextAlign.Center);
                    builder.AddAttribute(39, "Template", (RenderFragment<object>)(context => cell => RenderDayCell(cell, context, capturedDate)));
                    builder.CloseComponent();
                }
            }
        }

        private static void RenderNameCell(RenderTreeBuilder builder, object context)
        {
            var student = context as StudentAbsenceDaysInfo;
            // A row without Info gets an empty name cell.
            if (student?.Info == null)
                return;

            // Two copies of the name are written: a link to student/ followed by UserName, and a
            // plain span, each carrying a print-related class.
            builder.OpenElement(25, "a");
            builder.AddAttribute(26, "href", "student/" + student.Info.UserName);
            builder.AddAttribute(27, "class", "student-link HiddenInPrint");
            builder.AddAttribute(28, ScopeAttribute);
            builder.AddContent(29, student.Info.FullName);
            builder.CloseElement();
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "VisibleInPrintOnly");
            builder.AddAttribute(33, ScopeAttribute);
            builder.AddContent(34, student.Info.FullName);
            builder.CloseElement();
        }

        private void RenderDayCell(RenderTreeBuilder builder, object context, DateTime capturedDate)
        {
            var student = context as StudentAbsenceDaysInfo;
            // Matches on calendar day only, ignoring time; if several records share that day, only
            // the first is used.
            var day = student?.Days?.FirstOrDefault(d => d.Date.Date == capturedDate.Date);

            // Three outcomes: a record with absence shows the minutes with a class and tooltip, a
            // record with zero or fewer minutes shows 0, and no record for the day shows a dash.
            if (day != null && day.AbsenceMinutes > 0)
            {
                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", GetDayAbsenceClass(day));
                // Tooltip lists the reasons comma-separated, so reasons A and B give "A, B".
                builder.AddAttribute(42, "title", string.Join(", ", day.Reasons));
                builder.AddAttribute(43, ScopeAttribute);
                builder.AddContent(44, day.AbsenceMinutes);
                builder.CloseElement();
            }
            else if (day != null)
            {
                builder.AddMarkupContent(45, "<span class=\"day-present\" b-prtbboijl4>0</span>");
            }
            else
            {
                builder.AddMarkupContent(46, "<span class=\"day-no-data\" b-prtbboijl4>-</span>");
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // Subscribes before the first load and then loads directly, because no change event
            // may ever arrive.
            State.OnChange += HandleStateChange;
            HandleStateChange();
        }

        public void Dispose()
        {
            // Without this, StateManager would keep a reference to the component and keep calling
            // into it after disposal.
            State.OnChange -= HandleStateChange;
        }

        private async void HandleStateChange()
        {
            // InvokeAsync runs LoadData on the renderer's synchronization context, whichever
            // thread raised OnChange.
            await InvokeAsync(LoadData);
        }

        private async Task LoadData()
        {
            // If load 1 is still awaiting when load 2 starts, loadVersion becomes 2; load 1 then
            // returns early, and its finally leaves isLoading for load 2 to clear.
            int version = ++loadVersion;
            isLoading = true;

            try
            {
                // Use parameters if provided, otherwise fall back to state manager
                (DateTime start, DateTime end) = State.GetDateRange("Activity", StartDate, EndDate);

                // Fetch full student-day data
                var data = await Api.GetActivityStudentDaysAsync(ActivityId, start, end, State.OnlyActive);
                if (version != loadVersion)
                    return;
                // A null API result is treated as an empty list.
                studentDays = data ?? new List<StudentAbsenceDaysInfo>();

                // Extract unique dates from the data for column generation
                dateColumns = studentDays
                    .SelectMany(s => s.Days)
                    .Select(d => d.Date.Date)
                    .Distinct()
                    .OrderBy(d => d)
                    .ToList();
            }
            catch (Exception ex)
            {
                // Any failure leaves the previous studentDays and dateColumns in place.
                Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
            }
            finally
            {
                // Every load re-renders, but only the current one turns the loading indicator off.
                if (version == loadVersion)
                    isLoading = false;
                StateHasChanged();
            }
        }

        private string GetDayAbsenceClass(StudentAbsenceDay day)
        {
            // With zero available minutes the percentage is 0, so "day-present" is returned even
            // though RenderDayCell is then showing positive minutes.
            decimal percentage = day.AvailableMinutes > 0
                ? (decimal)day.AbsenceMinutes / (decimal)day.AvailableMinutes * 100
                : 0;

            // Examples: 10 of 60 minutes is about 16.7 percent and gives partial; 30 of 60 is
            // exactly 50 and gives high; 60 of 60 is 100 and gives full.
            if (percentage <= 0)
                return "day-present";
            else if (percentage >= 100)
                return "day-full-absence";
            else if (percentage >= 50)
                return "day-high-absence";
            else
                return "day-partial-absence";
        }
    }
}
