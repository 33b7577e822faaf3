/*
 * Shows, inside a collapsible panel, the absence of each student for one activity and course pair.
 * The panel fills its data through the loading hooks of StudentAbsencePanelBase. CanLoad requires
 * both ids. FetchAsync queries the API with the given date range and the state's active-only flag,
 * then sorts the result. The render tree wraps a virtual-scrolling StudentAbsenceGrid in a Panel
 * whose title shows the row count.
 */
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Components.Panels
{
    public class ActivityCourseStudentsPanel : StudentAbsencePanelBase
    {
        [Parameter] public string ActivityId { get; set; } = default!;
        [Parameter] public string CourseId { get; set; } = default!;


        /// <summary>
        /// Puts both ids ahead of the base key, so the composed key changes whenever either id
        /// changes.
        /// </summary>
        protected override string LoadKey => $"{ActivityId}|{CourseId}|{base.LoadKey}";

        protected override bool CanLoad()
            => !string.IsNullOrWhiteSpace(ActivityId) && !string.IsNullOrWhiteSpace(CourseId);

        protected override async Task<List<AbsenceData>> FetchAsync(DateTime start, DateTime end)
        {
            var items = await Api.GetActivityCourseStudentsAsync(ActivityId, CourseId, start, end, State.OnlyActive);
            // Sorts by highest absence first, with ties broken by name ascending. For example,
            // rows at 30%, 10% and 30% come out as the two 30% rows in name order, then the 10%
            // row.
            return items.OrderByDescending(x => x.AbsencePercent).ThenBy(x => x.name).ToList();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null list counts as 0, so the title reads "(0)" before any data arrives.
            var count = students == null ? 0 : students.Count;

            builder.OpenComponent<Panel>(0);
            builder.AddComponentParameter(1, "Title", Localizer["StudentsAbsenceOnThisActivityAndCourse"] + " (" + count.ToString() + ")");
            builder.AddComponentParameter(2, "IsLoading", isLoading);
            builder.AddComponentParameter(3, "LoadingText", Localizer["LoadingData"]);
            builder.AddComponentParameter(4, "IsEmpty", students == null || !students.Any());
            builder.AddComponentParameter(5, "EmptyMessage", Localizer["NoStudentsFound"]);
            builder.AddComponentParameter(6, "IsCollapsible", true);
            builder.AddComponentParameter(7, "PersistKey", "activity-course-students");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<StudentAbsenceGrid>(9);
                content.AddComponentParameter(10, "Items", students);
                content.AddComponentParameter(11, "ShowPresentColumn", true);
                content.AddComponentParameter(12, "ShowTrend", true);
                content.AddComponentParameter(13, "ShowReason", false);
                content.AddComponentParameter(14, "ShowTotalFooter", true);
                content.AddComponentParameter(15, "Pageable", false);
                // Paging is off and virtual scrolling is on, so the fixed 40 px row height and
                // 500px grid height together decide how many rows are rendered at once.
                content.AddComponentParameter(16, "ScrollMode", GridScrollMode.Virtual);
                content.AddComponentParameter(17, "RowHeight", 40m);
                content.AddComponentParameter(18, "Height", "500px");
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
