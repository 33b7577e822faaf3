/*
 * Shows per-student absence for one course in a collapsible panel, built on
 * StudentAbsencePanelBase. The class supplies the course-specific pieces through overrides: a
 * default context name, a load key that includes CourseId, a guard against a blank CourseId, and
 * the headmaster course API call. It renders the inherited students list through a
 * StudentAbsenceGrid.
 */
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using ELDANOR.Data.Models.Absence;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AttendanceStatistics.Web.Components.Panels
{
    /// Headmaster (campus supervisor) scope for per-student absence for
    /// one course.
    public class HeadmasterCourseStudentAbsencePanel : StudentAbsencePanelBase
    {
        [Parameter]
        public string CourseId { get; set; } = null!;

        protected override string DefaultContext => "Headmaster";

        /// <summary>
        /// Prefixes the base key with CourseId, so course C1 with base key K gives "C1|K" and the
        /// key changes whenever the course does.
        /// </summary>
        protected override string LoadKey => $"{CourseId}|{base.LoadKey}";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Panel>(0);
            builder.AddComponentParameter(1, "Title", Localizer["CourseStudents"]);
            builder.AddComponentParameter(2, "IsLoading", isLoading);
            builder.AddComponentParameter(3, "LoadingText", Localizer["LoadingData"]);
            // Empty means either no list yet or a list with no items.
            builder.AddComponentParameter(4, "IsEmpty", students == null || !students.Any());
            builder.AddComponentParameter(5, "EmptyMessage", Localizer["NoStudentsFound"]);
            builder.AddComponentParameter(6, "IsCollapsible", true);
            builder.AddComponentParameter(7, "PersistKey", "headmaster-course-students");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderContent);
            builder.CloseComponent();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<StudentAbsenceGrid>(9);
            // Passes the inherited list as a read-only collection, ten rows per page, with a
            // totals footer and without the active-on-activity column.
            builder.AddComponentParameter(10, "Items", (IReadOnlyCollection<AbsenceData>)students);
            builder.AddComponentParameter(11, "ShowTotalFooter", true);
            builder.AddComponentParameter(12, "ShowActiveOnActivity", false);
            builder.AddComponentParameter(13, "PageSize", 10);
            builder.AddComponentParameter(14, "Height", "500px");
            builder.CloseComponent();
        }

        /// <summary>
        /// A null, empty or whitespace CourseId reports that nothing can be loaded.
        /// </summary>
        protected override bool CanLoad()
            => !string.IsNullOrWhiteSpace(CourseId);

        /// <summary>
        /// Passes the resolved range straight to the API with only the course id; no active-only
        /// flag is sent.
        /// </summary>
        protected override async Task<List<AbsenceData>?> FetchAsync(DateTime start, DateTime end)
            => await Api.GetHeadmasterCourseAbsenceAsync(CourseId, start, end);
    }
}
