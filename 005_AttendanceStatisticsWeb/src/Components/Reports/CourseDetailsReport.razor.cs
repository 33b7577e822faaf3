/*
 * Renders a course's per-student absence report as a Blazor component built by hand with a
 * RenderTreeBuilder. The Data parameter is cast to a list of students in OnParametersSetAsync.
 * BuildRenderTree wraps RenderReport in a ReportPanel. RenderReport writes the header lines and
 * then a table whose head, body and foot come from RenderHeader, RenderBody and RenderFooter.
 * Column visibility, labels, the reporting interval and value formatting are all read from the
 * injected StateManager on every render. Each helper opens its own region, so the sequence numbers
 * inside it can start again at 0.
 */
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Components.Reports
{
    public class CourseDetailsReport : ComponentBase
    {
        /// <summary>
        /// Attached as a valueless attribute to every element this class emits.
        /// </summary>
        private const string CssScope = "b-pw4t856uom";

        [Inject] private StateManager State { get; set; } = default!;
        [Inject] private TranslationService Localizer { get; set; } = default!;

        [Parameter] public object? Data { get; set; }
        [Parameter] public ActivityDetails? AdditionalData { get; set; }
        /// <summary>
        /// Re-read from state on each access, so a change to the "global" interval shows up on the
        /// next render.
        /// </summary>
        public ReportInterval interval => State.GetSelectedIntervalOrDefault("global");

        private List<AbsenceDataExtended>? students { get; set; }

        /// <summary>
        /// A null Data returns early and leaves students as it was. Data that is not a
        /// List&lt;AbsenceDataExtended&gt; makes the `as` cast set students to null, which renders
        /// an empty body and no footer.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (Data == null)
            {
                return;
            }

            students = Data as List<AbsenceDataExtended>;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ReportPanel>(0);
            // ActivityCode is passed as a format argument and may be null when AdditionalData is
            // missing.
            builder.AddComponentParameter(1, "Title", Localizer["CourseDetailsReportHeader", [AdditionalData?.ActivityCode]]);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderReport);
            builder.CloseComponent();
        }

        private void RenderReport(RenderTreeBuilder builder)
        {
            // The lesson-length line appears only in Lessons mode.
            if (State.CurrentAbsenceDisplayMode == StateManager.AbsenceDisplayMode.Lessons)
            {
                AddPrintLine(builder, 0, Localizer["LessonLength"], $"{State.LessonLengthMinutes} {Localizer["Minutes"]}");
            }

            if (AdditionalData != null)
            {
                builder.OpenRegion(1);
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, CssScope);
                // Uses Description when present and falls back to ActivityCode otherwise.
                builder.AddContent(2, $"{Localizer["Activity"]}: {AdditionalData.Description ?? AdditionalData.ActivityCode}");
                builder.CloseElement();
                builder.CloseRegion();
            }

            AddPrintLine(builder, 2, Localizer["Period"], $"{interval.FromDate.ToString("dd-MM-yyyy")} - {interval.ToDate.ToString("dd-MM-yyyy")}");
            // This is the local time at render, so it changes each time the component re-renders.
            AddPrintLine(builder, 3, Localizer["Printed"], DateTime.Now.ToString("dd-MM-yyyy HH:mm"));

            builder.OpenRegion(4);
            builder.OpenElement(0, "table");
            builder.AddAttribute(1, "class", "report-table");
            builder.AddAttribute(2, CssScope);
            RenderHeader(builder, 3);
            RenderBody(builder, 4);
            // The body is always emitted, possibly empty, but the footer needs rows to sum.
            if (students != null)
            {
                RenderFooter(builder, 5, students);
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Column sequences 4 to 11 here match those in RenderBody and RenderFooter. The three
        /// optional columns are gated by the same settings flags in all three methods, which keeps
        /// the header, rows and totals aligned.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder, int sequence)
        {
            var settings = State.SiteSettings.webSiteSettings;
            var labels = State.SiteSettings.languageSettings;

            builder.OpenRegion(sequence);
            builder.OpenElement(0, "thead");
            builder.AddAttribute(1, CssScope);
            builder.OpenElement(2, "tr");
            builder.AddAttribute(3, CssScope);
            AddCell(builder, 4, "th", null, null);
            AddCell(builder, 5, "th", "text-end", Localizer["Name"]);
            // The unit label returned by state is used as a localization key rather than shown
            // directly.
            AddCell(builder, 6, "th", "text-end", Localizer[State.GetAbsenceUnitLabel()]);
            AddCell(builder, 7, "th", "text-end", labels.PresentLabel);
            if (settings.Absence_ShowLate)
            {
                AddCell(builder, 8, "th", "text-end", labels.LateLabel);
            }
            if (settings.Absence_ShowLegal)
            {
                AddCell(builder, 9, "th", "text-end", labels.LegalLabel);
            }
            if (settings.Absence_ShowIllegal)
            {
                AddCell(builder, 10, "th", "text-end", labels.IllegalLabel);
            }
            AddCell(builder, 11, "th", "text-end", Localizer["AbsencePercent"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Rows reuse the same sequence numbers on each loop pass, which the builder permits for
        /// repeated content.
        /// </summary>
        private void RenderBody(RenderTreeBuilder builder, int sequence)
        {
            var settings = State.SiteSettings.webSiteSettings;

            builder.OpenRegion(sequence);
            builder.OpenElement(0, "tbody");
            builder.AddAttribute(1, CssScope);
            if (students != null)
            {
                int rowNumber = 1;
                // Rows are sorted by highest absence percentage first, with ties broken by name.
                // The row number therefore reflects rank rather than input order.
                foreach (var student in students.OrderByDescending(x => x.AbsencePercent).ThenBy(x => x.name))
                {
                    builder.OpenElement(2, "tr");
                    builder.AddAttribute(3, CssScope);
                    AddCell(builder, 4, "td", null, rowNumber.ToString());
                    AddCell(builder, 5, "td", "text-end", student.name);
                    // FormatAbsenceValue receives raw minute counts. How they are shown depends on
                    // the current state.
                    AddCell(builder, 6, "td", "text-end", State.FormatAbsenceValue(student.TotalMinutes));
                    AddCell(builder, 7, "td", "text-end", State.FormatAbsenceValue(student.Present));
                    if (settings.Absence_ShowLate)
                    {
                        AddCell(builder, 8, "td", "text-end", State.FormatAbsenceValue(student.Late));
                    }
                    if (settings.Absence_ShowLegal)
                    {
                        AddCell(builder, 9, "td", "text-end", State.FormatAbsenceValue(student.Legal));
                    }
                    if (settings.Absence_ShowIllegal)
                    {
                        AddCell(builder, 10, "td", "text-end", State.FormatAbsenceValue(student.Illegal));
                    }
                    AddPercentCell(builder, 11, student.AbsencePercent);
                    builder.CloseElement();
                    rowNumber++;
                }
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderFooter(RenderTreeBuilder builder, int sequence, List<AbsenceDataExtended> rows)
        {
            var settings = State.SiteSettings.webSiteSettings;

            // The footer percentage is recomputed from summed minutes rather than averaged from
            // the per-row percentages. Late, Legal and Illegal always count as absent, even when
            // their columns are hidden.
            int totalMinutes = rows.Sum(s => s.TotalMinutes);
            int absentMinutes = rows.Sum(s => s.Illegal + s.Late + s.Legal);
            // Worked example: 600 total minutes and 90 absent minutes give 90 / 600 * 100 = 15%. A
            // total of 0 yields 0% and avoids division by zero. The cast to decimal prevents
            // integer division from truncating to 0.
            decimal absencePercent = totalMinutes > 0 ? (decimal)absentMinutes / totalMinutes * 100m : 0m;

            builder.OpenRegion(sequence);
            builder.OpenElement(0, "tfoot");
            builder.AddAttribute(1, CssScope);
            builder.OpenElement(2, "tr");
            builder.AddAttribute(3, CssScope);
            // This first cell holds the label and student count, and the following null cell
            // leaves the Name column blank.
            AddCell(builder, 4, "td", null, $"{Localizer["Total"]} ({rows.Count} {Localizer["Students"]})");
            AddCell(builder, 5, "td", null, null);
            AddCell(builder, 6, "td", "text-end", State.FormatAbsenceValue(totalMinutes));
            AddCell(builder, 7, "td", "text-end", State.FormatAbsenceValue(rows.Sum(s => s.Present)));
            if (settings.Absence_ShowLate)
            {
                AddCell(builder, 8, "td", "text-end", State.FormatAbsenceValue(rows.Sum(s => s.Late)));
            }
            if (settings.Absence_ShowLegal)
            {
                AddCell(builder, 9, "td", "text-end", State.FormatAbsenceValue(rows.Sum(s => s.Legal)));
            }
            if (settings.Absence_ShowIllegal)
            {
                AddCell(builder, 10, "td", "text-end", State.FormatAbsenceValue(rows.Sum(s => s.Illegal)));
            }
            AddPercentCell(builder, 11, absencePercent);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Each print line is a div with class h4_print containing "label: value".
        /// </summary>
        private static void AddPrintLine(RenderTreeBuilder builder, int sequence, string label, string value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "h4_print");
            builder.AddAttribute(2, CssScope);
            builder.AddContent(3, $"{label}: {value}");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// A null cssClass omits the class attribute, and null text produces an empty cell. The
        /// fixed inner sequence numbers stay stable whether or not the class is added.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, int sequence, string element, string? cssClass, string? text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, element);
            if (cssClass != null)
            {
                builder.AddAttribute(1, "class", cssClass);
            }
            builder.AddAttribute(2, CssScope);
            builder.AddContent(3, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The percentage sits in a span whose class comes from AbsenceClassification.GetBadgeClass
        /// based on the same value.
        /// </summary>
        private static void AddPercentCell(RenderTreeBuilder builder, int sequence, decimal percent)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "td");
            builder.AddAttribute(1, "class", "text-end");
            builder.AddAttribute(2, CssScope);
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", AbsenceClassification.GetBadgeClass(percent));
            builder.AddAttribute(5, CssScope);
            // The format "0.##" keeps at most two decimals and drops trailing zeros, for example
            // 15 becomes "15%", 12.5 becomes "12.5%" and 33.3333 becomes "33.33%".
            builder.AddContent(6, percent.ToString("0.##") + "%");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
