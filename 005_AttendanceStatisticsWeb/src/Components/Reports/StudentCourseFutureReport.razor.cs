/*
 * Renders a printable per-course attendance forecast for one student inside a ReportPanel. The
 * course rows come from the Data parameter, and the student header comes from AdditionalData. The
 * selected interval, display mode, unit formatting and column visibility all come from the
 * injected StateManager. Each render recomputes totals and percentages from the current course
 * list. The late, legal and illegal columns are gated by the same three site settings in the
 * header, body and footer, so those three places must change together or the columns will
 * misalign.
 */
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;
using ELDANOR.Data.Models.Absence;
using Student = AttendanceStatistics.Web.Models.Student;


namespace AttendanceStatistics.Web.Components.Reports
{
    public class StudentCourseFutureReport : ComponentBase
    {
        /// <summary>
        /// Added as a bare attribute on every element this class emits, including the outer div and
        /// span around the overall percentage.
        /// </summary>
        private const string ScopeAttribute = "b-srvlgl74si";

        [Parameter] public object? Data { get; set; }
        [Parameter] public Student? AdditionalData { get; set; }

        /// <summary>
        /// Read from State on every access under the "global" key, so the period line always
        /// reflects the current selection rather than a cached value.
        /// </summary>
        public ReportInterval interval => State.GetSelectedIntervalOrDefault("global");

        [Inject] private StateManager State { get; set; } = default!;
        [Inject] private TranslationService Localizer { get; set; } = default!;
        private List<CourseInfo> courses { get; set; } = new();

        /// <summary>
        /// A null Data leaves the previous course list in place. A Data value of any type other
        /// than List&lt;CourseInfo&gt; replaces it with an empty list.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (Data == null) return;
            courses = Data as List<CourseInfo> ?? new();
        }

        /// <summary>
        /// The whole report body is passed to ReportPanel as its ChildContent, with the localized
        /// forecast title, so the panel controls the outer layout.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ReportPanel>(0);
            builder.AddComponentParameter(1, "Title", Localizer["CourseForecast"]);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildReportContent);
            builder.CloseComponent();
        }

        private void BuildReportContent(RenderTreeBuilder builder)
        {
            // Absence counts only illegal, late and legal. Present is shown as a column but never
            // counts as absence.
            var unitLabel = Localizer[State.GetAbsenceUnitLabel()];
            var settings = State.SiteSettings;
            var totalMinutes = courses.Sum(c => c.totalMinutes);
            var absentMinutes = courses.Sum(c => c.illegal + c.late + c.legal);
            // The overall percentage is taken from summed minutes, not averaged per course. For
            // example, a course with 100 total and 50 absent (50%) plus one with 900 total and 0
            // absent (0%) gives 50/1000 = 5%, not 25%.
            var totalPercentage = AbsencePercentage(totalMinutes, absentMinutes);

            // If AdditionalData is null, both parts are empty and the line shows just " - ".
            AddInfoLine(builder, 10, Localizer["Name"], $"{AdditionalData?.CurrentStudentLogin} - {AdditionalData?.DisplayName}");
            AddInfoLine(builder, 20, Localizer["Period"], $"{interval.FromDate.ToString("dd-MM-yyyy")} - {interval.ToDate.ToString("dd-MM-yyyy")}");
            // The lesson length is only relevant when values are shown as lessons, so the line is
            // omitted in other modes.
            if (State.CurrentAbsenceDisplayMode == StateManager.AbsenceDisplayMode.Lessons)
            {
                AddInfoLine(builder, 30, Localizer["LessonLength"], $"{State.LessonLengthMinutes} {Localizer["Minutes"]}");
            }
            // DateTime.Now is the local time of the running process at render time.
            AddInfoLine(builder, 40, Localizer["Printed"], DateTime.Now.ToString("dd-MM-yyyy HH:mm"));
            // The unit label doubles as the caption here, and the value is the total for the
            // period without a trailing unit.
            AddInfoLine(builder, 50, unitLabel, State.FormatAbsenceValue(totalMinutes));
            AddInfoLine(builder, 60, Localizer["Absence"], $"{State.FormatAbsenceValue(absentMinutes)} {unitLabel}");

            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "h4_print");
            builder.AddAttribute(72, ScopeAttribute);
            builder.AddContent(73, Localizer["AbsencePercentageTooltip"]);
            builder.AddContent(74, ": ");
            builder.OpenElement(75, "span");
            builder.AddAttribute(76, ScopeAttribute);
            // The "0.##" format drops trailing zeros and uses the current culture's decimal
            // separator. For example, 15m prints "15" and 0.5m prints "0.5".
            builder.AddContent(77, totalPercentage.ToString("0.##"));
            builder.AddContent(78, "%");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(80, "table");
            builder.AddAttribute(81, "class", "report-table");
            builder.AddAttribute(82, ScopeAttribute);

            builder.OpenElement(83, "thead");
            builder.AddAttribute(84, ScopeAttribute);
            builder.OpenElement(85, "tr");
            builder.AddAttribute(86, ScopeAttribute);
            // Info lines use sequence numbers 10 apart and cells 5 apart, because the helpers
            // consume up to sequence+6 and blocks must not overlap.
            AddCell(builder, 90, "th", null, Localizer["Course"]);
            AddCell(builder, 95, "th", "text-end", unitLabel);
            AddCell(builder, 100, "th", "text-end", settings.languageSettings.PresentLabel);
            if (settings.webSiteSettings.Absence_ShowLate)
            {
                AddCell(builder, 105, "th", "text-end", settings.languageSettings.LateLabel);
            }
            if (settings.webSiteSettings.Absence_ShowLegal)
            {
                AddCell(builder, 110, "th", "text-end", settings.languageSettings.LegalLabel);
            }
            if (settings.webSiteSettings.Absence_ShowIllegal)
            {
                AddCell(builder, 115, "th", "text-end", settings.languageSettings.IllegalLabel);
            }
            // The percentage column is always present, whatever the visibility settings.
            AddCell(builder, 120, "th", "text-end", Localizer["AbsencePercent"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(130, "tbody");
            builder.AddAttribute(131, ScopeAttribute);
            if (courses != null)
            {
                foreach (var course in courses)
                {
                    // Sequence numbers repeat on each loop iteration, which keeps them constant
                    // per source position as the diffing requires.
                    builder.OpenElement(140, "tr");
                    builder.AddAttribute(141, ScopeAttribute);
                    // A period is appended after the course value.
                    AddCell(builder, 145, "td", null, $"{course.course}.");
                    AddCell(builder, 150, "td", "text-end", State.FormatAbsenceValue(course.totalMinutes));
                    AddCell(builder, 155, "td", "text-end", State.FormatAbsenceValue(course.present));
                    if (settings.webSiteSettings.Absence_ShowLate)
                    {
                        AddCell(builder, 160, "td", "text-end", State.FormatAbsenceValue(course.late));
                    }
                    if (settings.webSiteSettings.Absence_ShowLegal)
                    {
                        AddCell(builder, 165, "td", "text-end", State.FormatAbsenceValue(course.legal));
                    }
                    if (settings.webSiteSettings.Absence_ShowIllegal)
                    {
                        AddCell(builder, 170, "td", "text-end", State.FormatAbsenceValue(course.illegal));
                    }
                    // Each row follows the same rule as the overall figure: the course's absent
                    // minutes divided by its total minutes.
                    var percentage = AbsencePercentage(course.totalMinutes, course.illegal + course.late + course.legal);
                    AddPercentageCell(builder, 175, percentage);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            if (courses != null)
            {
                builder.OpenElement(200, "tfoot");
                builder.AddAttribute(201, ScopeAttribute);
                builder.OpenElement(202, "tr");
                builder.AddAttribute(203, ScopeAttribute);
                builder.OpenElement(204, "td");
                // This single cell spans the course column, so the footer values line up under the
                // header columns.
                builder.AddAttribute(205, "colspan", "1");
                builder.AddAttribute(206, ScopeAttribute);
                builder.AddContent(207, Localizer["Total"]);
                builder.CloseElement();
                AddCell(builder, 210, "td", "text-end", State.FormatAbsenceValue(totalMinutes));
                AddCell(builder, 215, "td", "text-end", State.FormatAbsenceValue(courses.Sum(c => c.present)));
                if (settings.webSiteSettings.Absence_ShowLate)
                {
                    AddCell(builder, 220, "td", "text-end", State.FormatAbsenceValue(courses.Sum(c => c.late)));
                }
                if (settings.webSiteSettings.Absence_ShowLegal)
                {
                    AddCell(builder, 225, "td", "text-end", State.FormatAbsenceValue(courses.Sum(c => c.legal)));
                }
                if (settings.webSiteSettings.Absence_ShowIllegal)
                {
                    AddCell(builder, 230, "td", "text-end", State.FormatAbsenceValue(courses.Sum(c => c.illegal)));
                }
                AddPercentageCell(builder, 235, totalPercentage);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Returns 0 when the total is zero or negative, so courses without scheduled minutes show
        /// 0% rather than throwing. For example, 90 absent of 600 total gives 90 / 600 * 100 = 15.
        /// </summary>
        private static decimal AbsencePercentage(int totalMinutes, int absentMinutes) =>
            totalMinutes > 0 ? (decimal)absentMinutes / totalMinutes * 100 : 0m;

        /// <summary>
        /// Emits a "label: value" div and uses sequence through sequence+5.
        /// </summary>
        private static void AddInfoLine(RenderTreeBuilder builder, int sequence, string label, object? value)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "h4_print");
            builder.AddAttribute(sequence + 2, ScopeAttribute);
            builder.AddContent(sequence + 3, label);
            builder.AddContent(sequence + 4, ": ");
            builder.AddContent(sequence + 5, value);
            builder.CloseElement();
        }

        /// <summary>
        /// When cssClass is null, the class attribute is skipped and sequence+1 goes unused.
        /// Skipping is fine because sequence numbers only need to be increasing and stable.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, int sequence, string element, string? cssClass, object? content)
        {
            builder.OpenElement(sequence, element);
            if (cssClass != null)
            {
                builder.AddAttribute(sequence + 1, "class", cssClass);
            }
            builder.AddAttribute(sequence + 2, ScopeAttribute);
            builder.AddContent(sequence + 3, content);
            builder.CloseElement();
        }

        /// <summary>
        /// The span's class comes from AbsenceClassification.GetBadgeClass for this percentage.
        /// That call is the only thing that varies the cell's styling.
        /// </summary>
        private static void AddPercentageCell(RenderTreeBuilder builder, int sequence, decimal percentage)
        {
            builder.OpenElement(sequence, "td");
            builder.AddAttribute(sequence + 1, "class", "text-end");
            builder.AddAttribute(sequence + 2, ScopeAttribute);
            builder.OpenElement(sequence + 3, "span");
            builder.AddAttribute(sequence + 4, "class", AbsenceClassification.GetBadgeClass(percentage));
            builder.AddAttribute(sequence + 5, ScopeAttribute);
            builder.AddContent(sequence + 6, percentage.ToString("0.##") + "%");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
