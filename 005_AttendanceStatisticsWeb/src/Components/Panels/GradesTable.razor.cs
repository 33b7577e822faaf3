/*
 * Lists one student's grades for the interval selected in StateManager, inside a collapsible
 * Panel, with a summary line showing the count and the average. Every state change reloads the
 * list, but only when StudentId is set. A version counter discards responses from loads that a
 * newer load has overtaken. The Grade column gets a CSS class from GetGradeClass, and the average
 * averages only the grade values that parse as numbers.
 */
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Components.Panels;

public class GradesTable : ComponentBase, IDisposable
{
    [Inject] private NotificationManager Notify { get; set; } = null!;
    [Inject] private StateManager State { get; set; } = null!;
    [Inject] private AbsenceApiService Api { get; set; } = null!;
    [Inject] private TranslationService Localizer { get; set; } = null!;

    /// <summary>
    /// No load runs while this is empty or whitespace, so Grades stays null and the panel shows its
    /// empty message.
    /// </summary>
    [Parameter] public string StudentId { get; set; } = "";

    private List<Grades>? Grades { get; set; }
    private bool IsLoading { get; set; } = false;
    private int loadVersion;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Panel>(0);
        builder.AddComponentParameter(1, "Title", Localizer["StudentGrades"]);
        builder.AddComponentParameter(2, "IsLoading", IsLoading);
        // Null and empty lists both count as empty.
        builder.AddComponentParameter(3, "IsEmpty", Grades == null || !Grades.Any());
        builder.AddComponentParameter(4, "EmptyMessage", Localizer["NoGradesAvailable"]);
        builder.AddComponentParameter(5, "IsCollapsible", true);
        builder.AddComponentParameter(6, "PersistKey", "student-grades");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<TelerikGrid<Grades>>(8);
            content.AddComponentParameter(9, "Data", Grades);
            content.AddComponentParameter(10, "Height", "400px");
            content.AddComponentParameter(11, "Pageable", true);
            content.AddComponentParameter(12, "PageSize", 10);
            content.AddComponentParameter(13, "Sortable", true);
            content.AddComponentParameter(14, "Groupable", false);
            content.AddComponentParameter(15, "FilterMode", GridFilterMode.None);
            content.AddAttribute(16, "GridColumns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<GridColumn>(17);
                columns.AddComponentParameter(18, "Field", "DueDate");
                columns.AddComponentParameter(19, "Title", Localizer["Date"]);
                columns.AddComponentParameter(20, "Width", "120px");
                // The date is written in the fixed format yyyy-MM-dd, not the culture's format.
                columns.AddAttribute(21, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var grade = context as Grades;
                    cell.OpenElement(22, "span");
                    cell.AddContent(23, grade?.DueDate.ToString("yyyy-MM-dd"));
                    cell.CloseElement();
                }));
                columns.CloseComponent();
                columns.AddMarkupContent(24, "\n                ");

                columns.OpenComponent<GridColumn>(25);
                columns.AddComponentParameter(26, "Title", Localizer["Description"]);
                columns.AddComponentParameter(27, "Width", "250px");
                // This column has no Field. It joins the education description, course description
                // and course level with single spaces.
                columns.AddAttribute(28, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var grade = context as Grades;
                    cell.OpenElement(29, "span");
                    cell.AddContent(30, grade?.EducationDescription);
                    cell.AddContent(31, " ");
                    cell.AddContent(32, grade?.CourseDescription);
                    cell.AddContent(33, " ");
                    cell.AddContent(34, grade?.CourseLevel);
                    cell.CloseElement();
                }));
                columns.CloseComponent();
                columns.AddMarkupContent(35, "\n                ");

                columns.OpenComponent<GridColumn>(36);
                columns.AddComponentParameter(37, "Field", "EvaluationFormDescription");
                columns.AddComponentParameter(38, "Title", Localizer["Evaluation"]);
                columns.CloseComponent();
                columns.AddMarkupContent(39, "\n                ");

                columns.OpenComponent<GridColumn>(40);
                columns.AddComponentParameter(41, "Field", "GradeValue");
                columns.AddComponentParameter(42, "Title", Localizer["Grade"]);
                columns.AddComponentParameter(43, "Width", "100px");
                columns.AddAttribute(44, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var grade = context as Grades;
                    cell.OpenElement(45, "span");
                    // A non-numeric grade gets an empty class, which leaves just "grade-value ".
                    cell.AddAttribute(46, "class", "grade-value " + GetGradeClass(grade?.GradeValue));
                    cell.AddContent(47, grade?.GradeValue);
                    cell.CloseElement();
                }));
                columns.CloseComponent();
                columns.AddMarkupContent(48, "\n                ");

                columns.OpenComponent<GridColumn>(49);
                columns.AddComponentParameter(50, "Title", Localizer["Type"]);
                columns.AddComponentParameter(51, "Width", "180px");
                columns.AddAttribute(52, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var grade = context as Grades;
                    cell.OpenElement(53, "span");
                    cell.AddContent(54, grade?.GradeType);
                    // The " - description" suffix is added only when a description exists; for
                    // example, type "W" with description "Written" shows "W - Written".
                    cell.AddContent(55, string.IsNullOrWhiteSpace(grade?.GradeTypeDescription) ? "" : " - " + grade.GradeTypeDescription);
                    cell.CloseElement();
                }));
                columns.CloseComponent();
            }));
            content.CloseComponent();
            content.AddMarkupContent(56, "\n\n        ");

            content.OpenElement(57, "div");
            content.AddAttribute(58, "class", "grades-summary");
            content.OpenElement(59, "strong");
            content.AddContent(60, Localizer["TotalGrades"]);
            content.AddContent(61, ":");
            content.CloseElement();
            content.AddContent(62, " ");
            // The total counts every row, including grades that are not numeric.
            content.AddContent(63, Grades?.Count ?? 0);
            // The average is shown only when it is positive, so it is hidden when no grade parses
            // as a number.
            if (averageGrade > 0)
            {
                content.AddMarkupContent(64, "<span class=\"separator\">|</span>\n                ");
                content.OpenElement(65, "strong");
                content.AddContent(66, Localizer["Average"]);
                content.AddContent(67, ":");
                content.CloseElement();
                content.AddContent(68, averageGrade.ToString("F2"));
            }
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        State.OnChange += HandleStateChange;
        HandleStateChange();
    }

    public void Dispose()
    {
        State.OnChange -= HandleStateChange;
    }

    private async void HandleStateChange()
    {
        // Without a student there is nothing to query, so state changes are ignored.
        if (string.IsNullOrWhiteSpace(StudentId))
            
            return;

        // InvokeAsync runs LoadData on the component's dispatcher, because StateManager may raise
        // OnChange from outside the render context.
        await InvokeAsync(LoadData);
    }

    private async Task LoadData()
    {
        // A later call raises loadVersion, which marks this call stale.
        var version = ++loadVersion;
        try
        {
            var interval = State.GetSelectedIntervalOrDefault();
            // The component renders the spinner before the network call instead of waiting for it.
            IsLoading = true;
            StateHasChanged();

            var result = await Api.GetStudentGradesAsync(StudentId, interval.FromDate, interval.ToDate);
            // A stale response is dropped, and the finally block leaves IsLoading set for the
            // newer load.
            if (version != loadVersion)
                return;
            Grades = result;

            IsLoading = false;
            StateHasChanged();

        }
        catch (UnauthorizedAccessException)
        {
            // An authorization failure shows its own message and does not pass the exception
            // along.
            Notify.ShowErrorNotification(Localizer["UnauthorizedAccess"]);
        }
        catch (Exception ex)
        {
            Notify.ShowErrorNotification(Localizer["ErrorLoadingOverview"], ex);

        }
        finally
        {
            // Only the newest load clears IsLoading, but a render happens on every path, including
            // stale and failed ones.
            if (version == loadVersion)
                IsLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// It is recomputed on each access, which means on every render of the summary.
    /// </summary>
    private double averageGrade
    {
        get
        {
            if (Grades?.Any() != true)
                return 0;

            // Grades that do not parse become null, and Average over double? skips nulls. Example:
            // "8", "6", "A" gives (8+6)/2 = 7, shown as 7.00. If no grade parses, Average returns
            // null, which becomes 0.
            return Grades
                .Select(g => double.TryParse(g.GradeValue, out var val) ? (double?)val : null)
                .Average() ?? 0;
        }
    }

    /// <summary>
    /// Maps a numeric grade to a CSS class by lower bound. Example: 12 gives excellent, 7.5 gives
    /// good, 4 gives pass, 2 gives fail. Null or text returns "", because TryParse fails.
    /// </summary>
    private string GetGradeClass(string? gradeValue)
    {
        if (double.TryParse(gradeValue, out var val))
        {
            if (val >= 10) return "grade-excellent";
            if (val >= 7) return "grade-good";
            if (val >= 4) return "grade-pass";
            return "grade-fail";
        }
        return "";
    }
}
