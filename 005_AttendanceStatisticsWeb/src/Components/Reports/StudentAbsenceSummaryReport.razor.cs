/*
 * Renders a printable absence summary for one student inside a ReportPanel, with header lines for
 * name, period, optional lesson length and print time, then overall totals and an absence
 * percentage, then a table with one row per day and a totals footer. OnParametersSetAsync converts
 * the untyped Data parameter into tendencyData, which each render reads through the row loop and
 * SumEvents. StateManager supplies the interval, the display mode, the site settings and the
 * formatting of minute values. Small static helpers emit repeated element patterns, each taking a
 * fixed range of sequence numbers.
 */
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Linq;
using System.Threading.Tasks;
using ELDANOR.Data.Models.Absence.Tendency;

namespace AttendanceStatistics.Web.Components.Reports
{
    public class StudentAbsenceSummaryReport : ComponentBase
    {
        /// <summary>
        /// Added as a bare attribute to each rendered element so scoped style rules can match it;
        /// AddAttribute with only a name renders the attribute without a value.
        /// </summary>
        private const string CssScope = "b-mbtkfrn2es";

        /// <summary>
        /// Set only in OnParametersSetAsync; while it is null the table body is empty and every sum
        /// is 0.
        /// </summary>
        private AbsenceDaysResult tendencyData;

        /// <summary>
        /// Typed as object; only an AbsenceDaysResult is used, and anything else leaves the report
        /// without rows.
        /// </summary>
        [Parameter] public object Data { get; set; }
        [Parameter] public Student AdditionalData { get; set; }

        [Inject] private UserAccessManager UserAccess { get; set; }
        [Inject] private StateManager State { get; set; }
        [Inject] private TranslationService Localizer { get; set; }
        /// <summary>
        /// Each access asks State again for the interval under the "global" key, so the period line
        /// uses the selection current at render time.
        /// </summary>
        public ELDANOR.Data.Models.Absence.ReportInterval interval => State.GetSelectedIntervalOrDefault("global");

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            string title = Localizer["AbsenceSummary"];

            builder.OpenComponent<ReportPanel>(0);
            builder.AddComponentParameter(1, "Title", title);
            // The body is passed as a RenderFragment, so BuildReportContent runs when ReportPanel
            // renders its ChildContent, not at this point.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildReportContent);
            builder.CloseComponent();
        }

        private void BuildReportContent(RenderTreeBuilder builder)
        {
            var siteSettings = State.SiteSettings.webSiteSettings;
            var labels = State.SiteSettings.languageSettings;
            var unitLabel = Localizer[State.GetAbsenceUnitLabel()];

            // OpenPrintLine uses three sequence numbers (div, class, scope), so the content starts
            // three higher, here 3 then 6. AdditionalData is read without a null check, so a
            // Student must be supplied.
            OpenPrintLine(builder, 3);
            builder.AddContent(6, Localizer["Name"]);
            builder.AddContent(7, ": ");
            builder.AddContent(8, AdditionalData.CurrentStudentLogin);
            builder.AddContent(9, " - ");
            builder.AddContent(10, AdditionalData.DisplayName);
            builder.CloseElement();
            builder.AddMarkupContent(11, "\n        ");

            OpenPrintLine(builder, 12);
            builder.AddContent(15, Localizer["Period"]);
            builder.AddContent(16, ": ");
            builder.AddContent(17, interval.FromDate.ToString("dd-MM-yyyy"));
            builder.AddContent(18, " - ");
            builder.AddContent(19, interval.ToDate.ToString("dd-MM-yyyy"));
            builder.CloseElement();

            // The lesson length line appears only in the Lessons display mode.
            if (State.CurrentAbsenceDisplayMode == StateManager.AbsenceDisplayMode.Lessons)
            {
                OpenPrintLine(builder, 20);
                builder.AddContent(23, Localizer["LessonLength"]);
                builder.AddContent(24, ": ");
                builder.AddContent(25, State.LessonLengthMinutes);
                builder.AddContent(26, " ");
                builder.AddContent(27, Localizer["Minutes"]);
                builder.CloseElement();
            }

            OpenPrintLine(builder, 28);
            builder.AddContent(31, Localizer["Printed"]);
            builder.AddContent(32, ": ");
            // Local time of the render, so a reprint shows a new timestamp.
            builder.AddContent(33, DateTime.Now.ToString("dd-MM-yyyy HH:mm"));
            builder.CloseElement();
            builder.AddMarkupContent(34, "\n        ");

            // Summed once per render and reused by the header lines, the percentage and the
            // footer; with no data both are 0.
            int totalMinutes = SumEvents(e => e.Minutes);
            int absenceMinutes = SumEvents(e => e.AbsenceMinutes);

            OpenPrintLine(builder, 35);
            builder.AddContent(38, unitLabel);
            builder.AddContent(39, ": ");
            builder.AddContent(40, State.FormatAbsenceValue(totalMinutes));
            builder.CloseElement();
            builder.AddMarkupContent(41, "\n\n        ");

            OpenPrintLine(builder, 42);
            builder.AddContent(45, Localizer["Absence"]);
            builder.AddContent(46, ": ");
            builder.AddContent(47, State.FormatAbsenceValue(absenceMinutes));
            builder.AddContent(48, " ");
            builder.AddContent(49, unitLabel);
            builder.CloseElement();
            builder.AddMarkupContent(50, "\n        ");

            // The guard stops a zero total from giving 0/0, which is NaN. Example: 90 absence
            // minutes out of 600 gives 15, printed "15" by "0.##"; a third gives 33.333…, printed
            // "33.33".
            double absencePercent = totalMinutes > 0 ? (double)absenceMinutes / totalMinutes * 100d : 0d;

            OpenPrintLine(builder, 51);
            builder.AddContent(54, Localizer["AbsencePercentageTooltip"]);
            builder.AddMarkupContent(55, ":\n");
            builder.OpenElement(56, "span");
            builder.AddAttribute(57, CssScope);
            builder.AddContent(58, absencePercent.ToString("0.##"));
            builder.AddContent(59, "%");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(60, "\n\n        ");

            // Header, body and footer test the same three site settings in the same order, so the
            // optional Late, Legal and Illegal columns stay aligned.
            builder.OpenElement(61, "table");
            builder.AddAttribute(62, "class", "report-table");
            builder.AddAttribute(63, CssScope);

            builder.OpenElement(64, "thead");
            builder.AddAttribute(65, CssScope);
            builder.OpenElement(66, "tr");
            builder.AddAttribute(67, CssScope);
            builder.OpenElement(68, "th");
            builder.AddAttribute(69, CssScope);
            builder.AddContent(70, Localizer["Date"]);
            builder.CloseElement();
            builder.AddMarkupContent(71, "\n                    ");
            // AddAlignedCell uses four sequence numbers, hence 72 here and 76 for the next markup.
            AddAlignedCell(builder, 72, "th", unitLabel);
            builder.AddMarkupContent(76, "\n                    ");
            AddAlignedCell(builder, 77, "th", labels.PresentLabel);
            if (siteSettings.Absence_ShowLate)
                AddAlignedCell(builder, 81, "th", labels.LateLabel);
            if (siteSettings.Absence_ShowLegal)
                AddAlignedCell(builder, 85, "th", labels.LegalLabel);
            if (siteSettings.Absence_ShowIllegal)
                AddAlignedCell(builder, 89, "th", labels.IllegalLabel);
            AddAlignedCell(builder, 93, "th", Localizer["AbsencePercent"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(97, "\n            ");

            builder.OpenElement(98, "tbody");
            builder.AddAttribute(99, CssScope);
            if (tendencyData?.Events != null)
            {
                // Rows are sorted by date ascending whatever order Events arrives in. Every row
                // reuses the same sequence numbers, and with no key the renderer matches rows by
                // position.
                foreach (AbsenceDay day in tendencyData.Events.OrderBy(e => e.Day))
                {
                    builder.OpenElement(100, "tr");
                    builder.AddAttribute(101, CssScope);
                    builder.OpenElement(102, "td");
                    builder.AddAttribute(103, CssScope);
                    // In a custom format "/" is replaced by the current culture's date separator.
                    builder.AddContent(104, day.Day.ToString("dd/MM/yyyy"));
                    builder.CloseElement();
                    builder.AddMarkupContent(105, "\n                            ");
                    AddAlignedCell(builder, 106, "td", State.FormatAbsenceValue(day.Minutes));
                    builder.AddMarkupContent(110, "\n                            ");
                    // Present time is derived, so a day with 300 minutes and 45 absence minutes
                    // shows 255.
                    AddAlignedCell(builder, 111, "td", State.FormatAbsenceValue(day.Minutes - day.AbsenceMinutes));
                    if (siteSettings.Absence_ShowLate)
                        AddAlignedCell(builder, 115, "td", State.FormatAbsenceValue(day.Late));
                    if (siteSettings.Absence_ShowLegal)
                        AddAlignedCell(builder, 119, "td", State.FormatAbsenceValue(day.Legal));
                    if (siteSettings.Absence_ShowIllegal)
                        AddAlignedCell(builder, 123, "td", State.FormatAbsenceValue(day.Illegal));
                    // The unrounded percentage, converted to decimal, picks the badge class. The
                    // shown text is the same value rounded to at most two decimals.
                    AddBadgeCell(builder, 127, (decimal)day.AbsencePercent, day.AbsencePercent.ToString("0.##"), "%\n                                ");
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            // The footer is written only when at least one day exists. An empty result shows the
            // header and an empty body.
            if (tendencyData?.Events != null && tendencyData.Events.Any())
            {
                builder.OpenElement(135, "tfoot");
                builder.AddAttribute(136, CssScope);
                builder.OpenElement(137, "tr");
                builder.AddAttribute(138, CssScope);
                builder.OpenElement(139, "td");
                builder.AddAttribute(140, CssScope);
                builder.AddContent(141, Localizer["Total"]);
                builder.CloseElement();
                builder.AddMarkupContent(142, "\n                        ");
                AddAlignedCell(builder, 143, "td", State.FormatAbsenceValue(totalMinutes));
                builder.AddMarkupContent(147, "\n                        ");
                // Summing each day's present value gives the same figure as the column above it.
                AddAlignedCell(builder, 148, "td", State.FormatAbsenceValue(SumEvents(e => e.Minutes - e.AbsenceMinutes)));
                if (siteSettings.Absence_ShowLate)
                    AddAlignedCell(builder, 152, "td", State.FormatAbsenceValue(SumEvents(e => e.Late)));
                if (siteSettings.Absence_ShowLegal)
                    AddAlignedCell(builder, 156, "td", State.FormatAbsenceValue(SumEvents(e => e.Legal)));
                if (siteSettings.Absence_ShowIllegal)
                    AddAlignedCell(builder, 160, "td", State.FormatAbsenceValue(SumEvents(e => e.Illegal)));
                // The overall ratio, not an average of the daily percentages. For example, 10% of
                // 100 minutes and 50% of 300 minutes give 160 of 400, so 40% rather than 30%.
                AddBadgeCell(builder, 164, (decimal)absencePercent, absencePercent.ToString("0.##"), "%\n                            ");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Opens a div and leaves it open; the caller adds content and must call CloseElement. Uses
        /// sequence through sequence+2.
        /// </summary>
        private static void OpenPrintLine(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "h4_print");
            builder.AddAttribute(sequence + 2, CssScope);
        }

        /// <summary>
        /// Uses sequence through sequence+3. Content goes through AddContent, so strings are
        /// encoded as text, not markup.
        /// </summary>
        private static void AddAlignedCell(RenderTreeBuilder builder, int sequence, string elementName, object content)
        {
            builder.OpenElement(sequence, elementName);
            builder.AddAttribute(sequence + 1, "class", "text-end");
            builder.AddAttribute(sequence + 2, CssScope);
            builder.AddContent(sequence + 3, content);
            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequence through sequence+7. trailingMarkup is inserted as raw markup after the
        /// text, inside the span.
        /// </summary>
        private static void AddBadgeCell(RenderTreeBuilder builder, int sequence, decimal badgeValue, string text, string trailingMarkup)
        {
            builder.OpenElement(sequence, "td");
            builder.AddAttribute(sequence + 1, "class", "text-end");
            builder.AddAttribute(sequence + 2, CssScope);
            builder.OpenElement(sequence + 3, "span");
            builder.AddAttribute(sequence + 4, "class", AbsenceClassification.GetBadgeClass(badgeValue));
            builder.AddAttribute(sequence + 5, CssScope);
            builder.AddContent(sequence + 6, text);
            builder.AddMarkupContent(sequence + 7, trailingMarkup);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Returns 0 when there is no result or no event list, and Sum over an empty list is also
        /// 0. Enumerable.Sum on int throws OverflowException instead of wrapping.
        /// </summary>
        private int SumEvents(Func<AbsenceDay, int> selector)
        {
            return tendencyData?.Events?.Sum(selector) ?? 0;
        }

        protected override async Task OnParametersSetAsync()
        {
            // A null Data returns early and keeps the previous tendencyData. A non-null Data of
            // another type sets it to null through the as cast.
            if (Data is null)
                return;
            tendencyData = Data as AbsenceDaysResult;
        }
    }
}
