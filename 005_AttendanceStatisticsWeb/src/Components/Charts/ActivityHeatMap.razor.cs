/*
 * Draws a grid of absence percentages, with one row per time slot and one column per day, and
 * draws it only when Data holds rows. The header text comes from DayLabels. Each cell is looked up
 * through GetCellData by the day number at the same index in Days and by the exact time-slot text.
 * A matched cell gets a colour class from its percentage and a multi-line tooltip shaped by the
 * injected StateManager's formatting and display mode. An unmatched cell shows a dash.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using static Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers;
using ELDANOR.Data.Models.Absence;
using AttendanceStatistics.Web.Extensions;
using System.Globalization;

namespace AttendanceStatistics.Web.Components.Charts
{
    public class ActivityHeatMap : ComponentBase
    {
        [Inject]
        private StateManager State { get; set; } = null!;

        [Inject]
        private TranslationService Localizer { get; set; } = null!;

        [Parameter]
        public List<HeatMapRow>? Data { get; set; }

        [Parameter]
        public List<int> Days { get; set; } = new();

        [Parameter]
        public List<string> TimeSlots { get; set; } = new();

        [Parameter]
        public List<string> DayLabels { get; set; } = new();


        /// <summary>
        /// The integer passed with each call is a fixed sequence number the renderer uses to diff
        /// output, so the same number repeating on every loop pass is expected.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Data != null && Data.Any()) {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "heatmap-container");
                __builder.AddAttribute(2, "b-pm1sl4khy7");
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "heatmap-wrapper");
                __builder.AddAttribute(5, "b-pm1sl4khy7");
                __builder.OpenElement(6, "div");
                __builder.AddAttribute(7, "class", "heatmap-header-row");
                __builder.AddAttribute(8, "b-pm1sl4khy7");
                // The empty corner cell sits above the time-label column, so the day headers line
                // up with the cell columns.
                __builder.AddMarkupContent(9, "<div class=\"heatmap-corner-cell\" b-pm1sl4khy7></div>");
                foreach (var dayLabel in DayLabels) {
                    __builder.OpenElement(10, "div");
                    __builder.AddAttribute(11, "class", "heatmap-day-header");
                    __builder.AddAttribute(12, "b-pm1sl4khy7");
                    __builder.AddContent(13, dayLabel);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                foreach (var timeSlot in TimeSlots) {
                    __builder.OpenElement(14, "div");
                    __builder.AddAttribute(15, "class", "heatmap-row");
                    __builder.AddAttribute(16, "b-pm1sl4khy7");
                    __builder.OpenElement(17, "div");
                    __builder.AddAttribute(18, "class", "heatmap-time-label");
                    __builder.AddAttribute(19, "b-pm1sl4khy7");
                    __builder.AddContent(20, timeSlot);
                    __builder.CloseElement();

                    // The number of columns is driven by Days, not by DayLabels.
                    for (int d = 0; d < Days.Count; d++) {
                        var dayNum = Days[d];
                        var dayLabel = DayLabels[d];
                        // GetCellData scans Data linearly for every cell, so a grid of 5 days by 8
                        // slots makes 40 scans.
                        var cellData = GetCellData(dayNum, timeSlot);
                        if (cellData != null) {
                            var cssClass = cellData.AbsencePercentage.GetHeatClass();
                            // The day name comes from the current culture with its first letter
                            // raised, not from DayLabels. The two minute lines are filled only in
                            // Lessons mode and stay blank otherwise. "0.##" turns 12.345 into
                            // "12.35" and 5 into "5".
                            var tooltip = $"{CultureInfo.CurrentCulture.DateTimeFormat.GetDayName((DayOfWeek)dayNum).FirstCharToUpper()} - {Localizer["Lesson"]} {timeSlot}\n                                {Localizer["NumberOfRegisteredLessons"]}: {State.FormatAbsenceValue(cellData.Minutes)}\n                                {Localizer["AbsenceLessons"]}: {State.FormatAbsenceValue(cellData.AbsenceMinutes)}\n                                {(State.CurrentAbsenceDisplayMode == StateManager.AbsenceDisplayMode.Lessons ? $"{Localizer["NumberOfTeachingMinutes"]}:{cellData.Minutes}" : string.Empty)}\n                                {(State.CurrentAbsenceDisplayMode == StateManager.AbsenceDisplayMode.Lessons ? $"{Localizer["AbsenceMinutes"]}:{cellData.AbsenceMinutes}" : string.Empty)}\n                                {Localizer["AbsenceForThePeriod"]}: {cellData.AbsencePercentage.ToString("0.##")}%\n                                ";
                            __builder.OpenElement(21, "div");
                            __builder.AddAttribute(22, "class", "heatmap-cell " + cssClass);
                            __builder.AddAttribute(23, "title", tooltip);
                            __builder.AddAttribute(24, "b-pm1sl4khy7");
                            __builder.OpenElement(25, "span");
                            __builder.AddAttribute(26, "class", "heatmap-value");
                            __builder.AddAttribute(27, "b-pm1sl4khy7");
                            __builder.AddContent(28, cellData.AbsencePercentage.ToString("0.##"));
                            __builder.AddContent(29, "%");
                            __builder.CloseElement();
                            __builder.CloseElement();
                        } else {
                            __builder.OpenElement(30, "div");
                            __builder.AddAttribute(31, "class", "heatmap-cell heatmap-cell-empty");
                            // An empty cell's tooltip uses the DayLabels entry, not the culture's
                            // day name.
                            __builder.AddAttribute(32, "title", dayLabel + " " + timeSlot + ": " + Localizer["NoData"]);
                            __builder.AddAttribute(33, "b-pm1sl4khy7");
                            __builder.AddMarkupContent(34, "<span class=\"heatmap-value\" b-pm1sl4khy7>-</span>");
                            __builder.CloseElement();
                        }
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement(); 
                __builder.CloseElement(); 
            }
        }

        private HeatMapRow? GetCellData(int day, string timeSlot)
        {
            // Only the first row matching both day and slot is shown, so later duplicates are
            // ignored; a null Data yields null.
            return Data?.FirstOrDefault(r => r.Day == day && r.StartTime == timeSlot);
        }
    }
}
