/*
 * Renders a printable absence report for the signed-in teacher inside a ReportPanel. It first
 * writes header lines: the lesson length (only in lesson mode), the teacher's user name and full
 * name, the selected period and the print time. Below them is a table with one row per student and
 * a totals footer. The student list arrives through the untyped Data parameter and is cast to
 * List<AbsenceData> in OnParametersSetAsync. BuildRenderTree then reads that list along with
 * StateManager, which supplies the unit label, the value formatting and the site flags that show
 * or hide the late, legal and illegal columns in the header, body and footer alike.
 */
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Components.Reports;

public class ContactTeacherAbsenceReport : ComponentBase
{
    /// <summary>
    /// Holds the rows to display. It stays null until Data yields a List&lt;AbsenceData&gt;, and
    /// while it is null the body stays empty and the footer is left out.
    /// </summary>
    private List<AbsenceData> students;

    /// <summary>
    /// Wraps the whole report in one ReportPanel whose ChildContent fragment writes the markup. The
    /// integer passed with each builder call is its sequence number, which the renderer compares
    /// between renders, so each position in the markup keeps its own fixed number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Components.Shared.ReportPanel>(0);
        __builder.AddComponentParameter(1, "Title", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["ContactTeacherReport", null]));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 => {
            // The lesson-length line only appears when values are counted in lessons and is
            // skipped in any other display mode.
            if (State.CurrentAbsenceDisplayMode == AttendanceStatistics.Web.Managers.StateManager.AbsenceDisplayMode.Lessons)
            {
                __builder2.OpenElement(3, "div");
                __builder2.AddAttribute(4, "class", "h4_print");
                __builder2.AddAttribute(5, "b-xenntjk0sj");
                __builder2.AddContent(6, Localizer["LessonLength", null]);
                __builder2.AddContent(7, ": ");
                __builder2.AddContent(8, State.LessonLengthMinutes);
                __builder2.AddContent(9, " ");
                __builder2.AddContent(10, Localizer["Minutes", null]);
                __builder2.CloseElement();
            }
            __builder2.OpenElement(11, "div");
            __builder2.AddAttribute(12, "class", "h4_print");
            __builder2.AddAttribute(13, "b-xenntjk0sj");
            __builder2.AddContent(14, Localizer["Teacher", null]);
            __builder2.AddContent(15, ": ");
            // The explicit cast throws InvalidCastException if UserVariablesObject holds an
            // incompatible type.
            __builder2.AddContent(16, ((ELDANOR.Data.Models.UserVariablesCore)UserAccess.UserVariablesObject).UserName);
            __builder2.AddContent(17, " - ");
            // String concatenation treats a null name part as empty, and Trim removes the leftover
            // space, so a teacher with only a first name shows no trailing blank.
            __builder2.AddContent(18, (((ELDANOR.Data.Models.UserVariablesCore)UserAccess.UserVariablesObject).FirstName + " " + ((ELDANOR.Data.Models.UserVariablesCore)UserAccess.UserVariablesObject).LastName).Trim());
            __builder2.CloseElement();
            __builder2.AddMarkupContent(19, "\n        ");
            __builder2.OpenElement(20, "div");
            __builder2.AddAttribute(21, "class", "h4_print");
            __builder2.AddAttribute(22, "b-xenntjk0sj");
            __builder2.AddContent(23, Localizer["Period", null]);
            __builder2.AddContent(24, ": ");
            // interval is re-evaluated on each access, so FromDate and ToDate come from two
            // separate GetSelectedIntervalOrDefault calls.
            __builder2.AddContent(25, interval.FromDate.ToString("dd-MM-yyyy"));
            __builder2.AddContent(26, " - ");
            __builder2.AddContent(27, interval.ToDate.ToString("dd-MM-yyyy"));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(28, "\n        ");
            __builder2.OpenElement(29, "div");
            __builder2.AddAttribute(30, "class", "h4_print");
            __builder2.AddAttribute(31, "b-xenntjk0sj");
            __builder2.AddContent(32, Localizer["Printed", null]);
            __builder2.AddContent(33, ": ");
            // Read from the local clock at render time, so every re-render refreshes the printed
            // timestamp.
            __builder2.AddContent(34, DateTime.Now.ToString("dd-MM-yyyy HH:mm"));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(35, "\n\n        ");
            __builder2.OpenElement(36, "table");
            __builder2.AddAttribute(37, "class", "report-table");
            __builder2.AddAttribute(38, "b-xenntjk0sj");
            __builder2.OpenElement(39, "thead");
            __builder2.AddAttribute(40, "b-xenntjk0sj");
            __builder2.OpenElement(41, "tr");
            __builder2.AddAttribute(42, "b-xenntjk0sj");
            // The empty first header cell sits above the row-number column.
            __builder2.AddMarkupContent(43, "<th b-xenntjk0sj></th>\n                    ");
            __builder2.OpenElement(44, "th");
            __builder2.AddAttribute(45, "b-xenntjk0sj");
            __builder2.AddContent(46, Localizer["Name", null]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(47, "\n                    ");
            __builder2.OpenElement(48, "th");
            __builder2.AddAttribute(49, "class", "text-end");
            __builder2.AddAttribute(50, "b-xenntjk0sj");
            // The unit heading is itself a translation key returned by StateManager, so it follows
            // the current display mode.
            __builder2.AddContent(51, Localizer[State.GetAbsenceUnitLabel(), null]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(52, "\n                    ");
            __builder2.OpenElement(53, "th");
            __builder2.AddAttribute(54, "class", "text-end");
            __builder2.AddAttribute(55, "b-xenntjk0sj");
            __builder2.AddContent(56, State.SiteSettings.languageSettings.PresentLabel);
            __builder2.CloseElement();
            // Each optional column depends on a site setting. The same flag is tested again for
            // the body cells and the footer totals, and all three places must change together or
            // cells shift under the wrong headings.
            if (State.SiteSettings.webSiteSettings.Absence_ShowLate)
            {
                __builder2.OpenElement(57, "th");
                __builder2.AddAttribute(58, "class", "text-end");
                __builder2.AddAttribute(59, "b-xenntjk0sj");
                __builder2.AddContent(60, State.SiteSettings.languageSettings.LateLabel);
                __builder2.CloseElement();
            }
            if (State.SiteSettings.webSiteSettings.Absence_ShowLegal)
            {
                __builder2.OpenElement(61, "th");
                __builder2.AddAttribute(62, "class", "text-end");
                __builder2.AddAttribute(63, "b-xenntjk0sj");
                __builder2.AddContent(64, State.SiteSettings.languageSettings.LegalLabel);
                __builder2.CloseElement();
            }
            if (State.SiteSettings.webSiteSettings.Absence_ShowIllegal)
            {
                __builder2.OpenElement(65, "th");
                __builder2.AddAttribute(66, "class", "text-end");
                __builder2.AddAttribute(67, "b-xenntjk0sj");
                __builder2.AddContent(68, State.SiteSettings.languageSettings.IllegalLabel);
                __builder2.CloseElement();
            }
            __builder2.OpenElement(69, "th");
            __builder2.AddAttribute(70, "class", "text-end");
            __builder2.AddAttribute(71, "b-xenntjk0sj");
            __builder2.AddContent(72, Localizer["AbsencePercent", null]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(73, "\n            ");
            __builder2.OpenElement(74, "tbody");
            __builder2.AddAttribute(75, "b-xenntjk0sj");
            if (students != null)
            {
                // Row numbers restart at 1 on every render and follow the sorted order, not the
                // stored order of the list.
                int rowNumber = 1;
                // Sorts by highest absence percentage first, and students with equal percentages
                // are ordered by name.
                foreach (AbsenceData e in students.OrderByDescending(x => x.AbsencePercent).ThenBy(x => x.name))
                {
                    __builder2.OpenElement(76, "tr");
                    __builder2.AddAttribute(77, "b-xenntjk0sj");
                    __builder2.OpenElement(78, "td");
                    __builder2.AddAttribute(79, "b-xenntjk0sj");
                    __builder2.AddContent(80, rowNumber);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(81, "\n                            ");
                    __builder2.OpenElement(82, "td");
                    __builder2.AddAttribute(83, "b-xenntjk0sj");
                    __builder2.AddContent(84, e.name);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(85, "\n                            ");
                    __builder2.OpenElement(86, "td");
                    __builder2.AddAttribute(87, "class", "text-end");
                    __builder2.AddAttribute(88, "b-xenntjk0sj");
                    // Values are passed raw to FormatAbsenceValue. The percentage cell uses
                    // e.AbsencePercent as supplied and is not recomputed from these cells.
                    __builder2.AddContent(89, State.FormatAbsenceValue(e.TotalMinutes));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(90, "\n                            ");
                    __builder2.OpenElement(91, "td");
                    __builder2.AddAttribute(92, "class", "text-end");
                    __builder2.AddAttribute(93, "b-xenntjk0sj");
                    __builder2.AddContent(94, State.FormatAbsenceValue(e.Present));
                    __builder2.CloseElement();
                    if (State.SiteSettings.webSiteSettings.Absence_ShowLate)
                    {
                        __builder2.OpenElement(95, "td");
                        __builder2.AddAttribute(96, "class", "text-end");
                        __builder2.AddAttribute(97, "b-xenntjk0sj");
                        __builder2.AddContent(98, State.FormatAbsenceValue(e.Late));
                        __builder2.CloseElement();
                    }
                    if (State.SiteSettings.webSiteSettings.Absence_ShowLegal)
                    {
                        __builder2.OpenElement(99, "td");
                        __builder2.AddAttribute(100, "class", "text-end");
                        __builder2.AddAttribute(101, "b-xenntjk0sj");
                        __builder2.AddContent(102, State.FormatAbsenceValue(e.Legal));
                        __builder2.CloseElement();
                    }
                    if (State.SiteSettings.webSiteSettings.Absence_ShowIllegal)
                    {
                        __builder2.OpenElement(103, "td");
                        __builder2.AddAttribute(104, "class", "text-end");
                        __builder2.AddAttribute(105, "b-xenntjk0sj");
                        __builder2.AddContent(106, State.FormatAbsenceValue(e.Illegal));
                        __builder2.CloseElement();
                    }
                    __builder2.OpenElement(107, "td");
                    __builder2.AddAttribute(108, "class", "text-end");
                    __builder2.AddAttribute(109, "b-xenntjk0sj");
                    __builder2.OpenElement(110, "span");
                    // GetBadgeClass derives the badge's CSS class from the same percentage that is
                    // printed inside it.
                    __builder2.AddAttribute(111, "class", AttendanceStatistics.Web.Extensions.AbsenceClassification.GetBadgeClass(e.AbsencePercent));
                    __builder2.AddAttribute(112, "b-xenntjk0sj");
                    // "0.##" keeps at most two decimals and drops trailing zeros, so 12.5 shows as
                    // "12.5", 33.3333 as "33.33" and 15 as "15".
                    __builder2.AddContent(113, e.AbsencePercent.ToString("0.##"));
                    __builder2.AddMarkupContent(114, "%\n                                ");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    rowNumber++;
                }
            }
            __builder2.CloseElement();
            // The footer is written whenever a list exists. An empty list still gets one, showing
            // a count of 0, zero sums and 0%.
            if (students != null)
            {
                __builder2.OpenElement(115, "tfoot");
                __builder2.AddAttribute(116, "b-xenntjk0sj");
                __builder2.OpenElement(117, "tr");
                __builder2.AddAttribute(118, "b-xenntjk0sj");
                __builder2.OpenElement(119, "td");
                __builder2.AddAttribute(120, "b-xenntjk0sj");
                __builder2.AddContent(121, Localizer["Total", null]);
                __builder2.AddContent(122, " (");
                __builder2.AddContent(123, students.Count);
                __builder2.AddContent(124, " ");
                __builder2.AddContent(125, Localizer["Students", null]);
                __builder2.AddContent(126, ")");
                __builder2.CloseElement();
                // The blank cell sits under the Name column, and the label occupies the row-number
                // column. Together they keep each total under its own value heading.
                __builder2.AddMarkupContent(127, "\n                        <td b-xenntjk0sj></td>\n                        ");
                __builder2.OpenElement(128, "td");
                __builder2.AddAttribute(129, "class", "text-end");
                __builder2.AddAttribute(130, "b-xenntjk0sj");
                __builder2.AddContent(131, State.FormatAbsenceValue(students.Sum(s => s.TotalMinutes)));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(132, "\n                        ");
                __builder2.OpenElement(133, "td");
                __builder2.AddAttribute(134, "class", "text-end");
                __builder2.AddAttribute(135, "b-xenntjk0sj");
                __builder2.AddContent(136, State.FormatAbsenceValue(students.Sum(s => s.Present)));
                __builder2.CloseElement();
                if (State.SiteSettings.webSiteSettings.Absence_ShowLate)
                {
                    __builder2.OpenElement(137, "td");
                    __builder2.AddAttribute(138, "class", "text-end");
                    __builder2.AddAttribute(139, "b-xenntjk0sj");
                    __builder2.AddContent(140, State.FormatAbsenceValue(students.Sum(s => s.Late)));
                    __builder2.CloseElement();
                }
                if (State.SiteSettings.webSiteSettings.Absence_ShowLegal)
                {
                    __builder2.OpenElement(141, "td");
                    __builder2.AddAttribute(142, "class", "text-end");
                    __builder2.AddAttribute(143, "b-xenntjk0sj");
                    __builder2.AddContent(144, State.FormatAbsenceValue(students.Sum(s => s.Legal)));
                    __builder2.CloseElement();
                }
                if (State.SiteSettings.webSiteSettings.Absence_ShowIllegal)
                {
                    __builder2.OpenElement(145, "td");
                    __builder2.AddAttribute(146, "class", "text-end");
                    __builder2.AddAttribute(147, "b-xenntjk0sj");
                    __builder2.AddContent(148, State.FormatAbsenceValue(students.Sum(s => s.Illegal)));
                    __builder2.CloseElement();
                }
                __builder2.OpenElement(149, "td");
                __builder2.AddAttribute(150, "class", "text-end");
                __builder2.AddAttribute(151, "b-xenntjk0sj");
                // The overall percentage is recomputed from summed values instead of averaging
                // per-student percentages, so students with more total time weigh more.
                int totalMinutes = students.Sum(s => s.TotalMinutes);
                // Late, legal and illegal values all count as absence here, even when their
                // columns are hidden by the site settings.
                int absenceMinutes = students.Sum(s => s.Illegal + s.Late + s.Legal);
                // Example: Late 30 + Legal 90 + Illegal 60 = 180 against 1200 total gives 180 /
                // 1200 * 100 = 15, shown as "15". Casting to decimal first stops integer division
                // from truncating 180/1200 to 0. The zero guard shows 0 for an empty or all-zero
                // list instead of dividing by zero.
                decimal absencePercent = totalMinutes > 0 ? ((decimal)absenceMinutes / totalMinutes) * 100m : 0;
                __builder2.OpenElement(152, "span");
                __builder2.AddAttribute(153, "class", AttendanceStatistics.Web.Extensions.AbsenceClassification.GetBadgeClass(absencePercent));
                __builder2.AddAttribute(154, "b-xenntjk0sj");
                __builder2.AddContent(155, absencePercent.ToString("0.##"));
                __builder2.AddMarkupContent(156, "%\n                            ");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
            return;
        }
        ));
        __builder.CloseComponent();
    }

    [Parameter]
    public object Data { get; set; }

    /// <summary>
    /// Evaluated on every read instead of stored, so it always reflects the interval StateManager
    /// currently returns for the "global" key.
    /// </summary>
    public ReportInterval interval => State.GetSelectedIntervalOrDefault("global");

    [Inject]
    private UserAccessManager UserAccess {get;set;}

    [Inject]
    private StateManager State { get; set; }

    [Inject]
    private TranslationService Localizer { get; set; }

    /// <summary>
    /// Runs each time parameters are set. A null Data returns early and leaves students as it was.
    /// A Data of any type other than List&lt;AbsenceData&gt; sets students to null through the as
    /// cast.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (Data == null) return;
        
        students = Data as List<AbsenceData>;
        // Produces a new list sorted by percentage. The table applies its own ordering, with a
        // name tie-break, when it renders, so the displayed order comes from there.
        students = students?.OrderByDescending(s => s.AbsencePercent).ToList();
    }
}
