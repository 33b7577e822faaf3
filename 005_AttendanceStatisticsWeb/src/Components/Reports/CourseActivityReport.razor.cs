/*
 * Renders a course activity report inside a ReportPanel. For each activity in a
 * CourseActivitiesModel it writes a section with the course name, the activity name and a table of
 * students showing available time, absence and absence percentage, followed by a totals footer.
 * Data arrives untyped and is cast in OnParametersSetAsync, and nothing renders until that cast
 * yields a model. StateManager supplies the display mode, which picks the column headings, and the
 * value formatting. AbsenceClassification picks the class of each percentage badge.
 */
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Components.Reports;

public class CourseActivityReport : ComponentBase
{
    /// <summary>
    /// Null until Data is a CourseActivitiesModel. While it is null the panel renders no content.
    /// </summary>
    private CourseActivitiesModel courses { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Components.Shared.ReportPanel>(0);
        __builder.AddComponentParameter(1, "Title", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["CourseActivitiesReport", null]));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 => {
            if (courses != null)
            {
                // Writes one section per activity, repeating the course name at the top of each.
                // An empty activities list leaves the panel empty.
                foreach (ActivityModel activity in courses.activities)
                {
                    __builder2.OpenElement(3, "div");
                    __builder2.AddAttribute(4, "class", "report-section");
                    __builder2.AddAttribute(5, "b-3brmc72ras");
                    __builder2.OpenElement(6, "div");
                    __builder2.AddAttribute(7, "class", "h4_print");
                    __builder2.AddAttribute(8, "b-3brmc72ras");
                    __builder2.AddContent(9, Localizer["Course", null]);
                    __builder2.AddContent(10, ": ");
                    __builder2.AddContent(11, courses.course);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(12, "\n                    ");
                    __builder2.OpenElement(13, "div");
                    __builder2.AddAttribute(14, "class", "h4_print");
                    __builder2.AddAttribute(15, "b-3brmc72ras");
                    __builder2.AddContent(16, Localizer["Activity", null]);
                    __builder2.AddContent(17, ": ");
                    __builder2.AddContent(18, activity.activity);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(19, "\n\n                    ");
                    __builder2.OpenElement(20, "table");
                    __builder2.AddAttribute(21, "class", "report-table");
                    __builder2.AddAttribute(22, "b-3brmc72ras");
                    __builder2.OpenElement(23, "thead");
                    __builder2.AddAttribute(24, "b-3brmc72ras");
                    __builder2.OpenElement(25, "tr");
                    __builder2.AddAttribute(26, "b-3brmc72ras");
                    __builder2.OpenElement(27, "th");
                    __builder2.AddAttribute(28, "class", "text-end");
                    __builder2.AddAttribute(29, "b-3brmc72ras");
                    __builder2.AddContent(30, Localizer["Name", null]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(31, "\n                                ");
                    __builder2.OpenElement(32, "th");
                    __builder2.AddAttribute(33, "class", "text-end");
                    __builder2.AddAttribute(34, "b-3brmc72ras");
                    __builder2.AddContent(35, Localizer[State.GetAbsenceUnitLabel(), null]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(36, "\n                                ");
                    __builder2.OpenElement(37, "th");
                    __builder2.AddAttribute(38, "class", "text-end");
                    __builder2.AddAttribute(39, "b-3brmc72ras");
                    // The absence heading uses one translation key in Minutes mode and
                    // "AbsenceLessons" in any other mode.
                    __builder2.AddContent(40, Localizer[State.CurrentAbsenceDisplayMode == StateManager.AbsenceDisplayMode.Minutes ? "Fraværsminutter" : "AbsenceLessons", null]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(41, "\n                                ");
                    __builder2.OpenElement(42, "th");
                    __builder2.AddAttribute(43, "class", "text-end");
                    __builder2.AddAttribute(44, "b-3brmc72ras");
                    __builder2.AddContent(45, Localizer["AbsencePercent", null]);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(46, "\n                        ");
                    __builder2.OpenElement(47, "tbody");
                    __builder2.AddAttribute(48, "b-3brmc72ras");
                    // Declared once outside the row loop and assigned in each activity's footer,
                    // so each section's totals overwrite the previous section's values.
                    int availableMinutes, absenceMinutes;
                    decimal absencePercent;
                    // Sorts by highest percentage first and breaks ties by student name. Each row
                    // carries its own AbsencePercent, which is shown as given rather than
                    // recomputed.
                    foreach (CourseActivityTable row in activity.courseActivityTable.OrderByDescending(x => x.AbsencePercent).ThenBy(x => x.StudentName))
                    {
                        __builder2.OpenElement(49, "tr");
                        __builder2.AddAttribute(50, "b-3brmc72ras");
                        __builder2.OpenElement(51, "td");
                        __builder2.AddAttribute(52, "class", "text-end");
                        __builder2.AddAttribute(53, "b-3brmc72ras");
                        __builder2.AddContent(54, row.StudentName);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(55, "\n                                    ");
                        __builder2.OpenElement(56, "td");
                        __builder2.AddAttribute(57, "class", "text-end");
                        __builder2.AddAttribute(58, "b-3brmc72ras");
                        __builder2.AddContent(59, State.FormatAbsenceValue(row.AvailableMinutes));
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(60, "\n                                    ");
                        __builder2.OpenElement(61, "td");
                        __builder2.AddAttribute(62, "class", "text-end");
                        __builder2.AddAttribute(63, "b-3brmc72ras");
                        __builder2.AddContent(64, State.FormatAbsenceValue(row.AbsenceMinutes));
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(65, "\n                                    ");
                        __builder2.OpenElement(66, "td");
                        __builder2.AddAttribute(67, "class", "text-end");
                        __builder2.AddAttribute(68, "b-3brmc72ras");
                        __builder2.OpenElement(69, "span");
                        // The cast gives GetBadgeClass the decimal type it also receives for the
                        // footer total.
                        __builder2.AddAttribute(70, "class", AttendanceStatistics.Web.Extensions.AbsenceClassification.GetBadgeClass((decimal)row.AbsencePercent));
                        __builder2.AddAttribute(71, "b-3brmc72ras");
                        // "0.##" shows at most two decimals without trailing zeros, for example
                        // 7.5 as "7.5" and 10 as "10".
                        __builder2.AddContent(72, row.AbsencePercent.ToString("0.##"));
                        __builder2.AddMarkupContent(73, "%\n                                        ");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(74, "\n                        ");
                    __builder2.OpenElement(75, "tfoot");
                    __builder2.AddAttribute(76, "b-3brmc72ras");
                    __builder2.OpenElement(77, "tr");
                    __builder2.AddAttribute(78, "b-3brmc72ras");
                    __builder2.OpenElement(79, "td");
                    __builder2.AddAttribute(80, "b-3brmc72ras");
                    __builder2.AddContent(81, Localizer["Total", null]);
                    __builder2.AddContent(82, " (");
                    // Counts every row in this activity's table. An empty table yields a footer
                    // with 0 students, zero sums and 0%.
                    __builder2.AddContent(83, activity.courseActivityTable.Count);
                    __builder2.AddContent(84, " ");
                    __builder2.AddContent(85, Localizer["Students", null]);
                    __builder2.AddContent(86, ")");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(87, "\n                                ");
                    __builder2.OpenElement(88, "td");
                    __builder2.AddAttribute(89, "class", "text-end");
                    __builder2.AddAttribute(90, "b-3brmc72ras");
                    __builder2.AddContent(91, State.FormatAbsenceValue(activity.courseActivityTable.Sum(s => s.AvailableMinutes)));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(92, "\n                                ");
                    __builder2.OpenElement(93, "td");
                    __builder2.AddAttribute(94, "class", "text-end");
                    __builder2.AddAttribute(95, "b-3brmc72ras");
                    __builder2.AddContent(96, State.FormatAbsenceValue(activity.courseActivityTable.Sum(s => s.AbsenceMinutes)));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(97, "\n                                ");
                    __builder2.OpenElement(98, "td");
                    __builder2.AddAttribute(99, "class", "text-end");
                    __builder2.AddAttribute(100, "b-3brmc72ras");
                    // The totals are summed again here rather than reusing the sums already
                    // written into the footer cells above.
                    availableMinutes = activity.courseActivityTable.Sum(s => s.AvailableMinutes);
                    absenceMinutes = activity.courseActivityTable.Sum(s => s.AbsenceMinutes);
                    // The result is weighted by available time, not an average of row percentages.
                    // For rows of 0/300 and 50/100 it gives 50 / 400 * 100 = 12.5, where the plain
                    // average would be 25. The decimal cast stops integer division from
                    // truncating, and a zero total shows 0 instead of dividing by zero.
                    absencePercent = availableMinutes > 0 ? ((decimal)absenceMinutes / availableMinutes) * 100m : 0;
                    __builder2.OpenElement(101, "span");
                    __builder2.AddAttribute(102, "class", AttendanceStatistics.Web.Extensions.AbsenceClassification.GetBadgeClass(absencePercent));
                    __builder2.AddAttribute(103, "b-3brmc72ras");
                    __builder2.AddContent(104, absencePercent.ToString("0.##"));
                    __builder2.AddMarkupContent(105, "%\n                                    ");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    // Closes the report-section div opened for this activity, so the next activity
                    // starts a fresh section.
                    __builder2.CloseElement();
                }
            }
            return;
        }));
        __builder.CloseComponent();
    }

    [Parameter]
    public object Data { get; set; }

    [Inject]
    private StateManager State { get; set; }

    [Inject]
    private TranslationService Localizer { get; set; }

    /// <summary>
    /// Runs each time parameters are set. A null Data returns early and keeps whatever courses held
    /// before. A Data of any other type sets courses to null through the as cast.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (Data == null) return;
        courses = Data as CourseActivitiesModel;
    }
}
