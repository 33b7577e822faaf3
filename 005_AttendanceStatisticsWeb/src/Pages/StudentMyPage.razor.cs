/*
 * Renders an absence page for the current user, using their UserAccess user name as the student
 * ID. The page has a header with an avatar, the display name and an education summary, then left
 * and right columns of panels that each receive the loaded Student or that ID. Student info is
 * fetched through AbsenceApiService on initialization and again on every StateManager change, and
 * a version counter ensures only the newest fetch sets the student. Until a fetch succeeds,
 * student is null, the header shows no name or description, and the panels receive null.
 */
using AttendanceStatistics.Web.Components.Panels;
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AttendanceStatistics.Web.Pages;

[Route("/studentpage")]
public class StudentMyPage : ComponentBase, IDisposable
{
    [Inject] private TranslationService Localizer { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private NotificationManager Notify { get; set; } = default!;
    [Inject] private UserAccessManager UserAccess { get; set; } = default!;
    [Inject] private StateManager State { get; set; } = default!;
    [Inject] private AbsenceApiService Api { get; set; } = default!;

    /// <summary>
    /// Null until the first fetch succeeds. A failed fetch keeps the previous value.
    /// </summary>
    private Student student;
    /// <summary>
    /// User name read from UserAccess at the start of each load and passed to the panels as their
    /// StudentId.
    /// </summary>
    private string StudentId;
    /// <summary>
    /// Incremented by each load so that a fetch finishing after a newer one has started is
    /// discarded.
    /// </summary>
    private int loadVersion;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddContent(2, Localizer["MyAbsence"]);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "page-container-fluid");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "row");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "col-12");
        builder.OpenComponent<PageHeader>(10);
        builder.AddComponentParameter(11, "Title", (string)Localizer["MyAbsence"]);
        builder.AddComponentParameter(12, "ShowOnlyActive", false);
        builder.CloseComponent();
        builder.AddMarkupContent(13, "\n            ");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "page-header");
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "header-left");
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "student-avatar avatar-fallback");
        // The image is added only when the URL is not blank. If the image fails to load, its
        // onerror handler adds avatar-hidden to it, leaving the surrounding avatar-fallback div.
        if (!string.IsNullOrWhiteSpace(student?.ImageUrl))
        {
            builder.OpenElement(20, "img");
            builder.AddAttribute(21, "src", student.ImageUrl);
            builder.AddAttribute(22, "alt", student.DisplayName);
            builder.AddAttribute(23, "onerror", "this.classList.add('avatar-hidden')");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(24, "\n                    ");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "header-info");
        builder.OpenElement(27, "h1");
        builder.AddContent(28, student?.DisplayName);
        builder.CloseElement();
        builder.AddMarkupContent(29, "\n                        ");
        builder.OpenElement(30, "p");
        builder.AddAttribute(31, "class", "page-description");
        builder.AddContent(32, GetPageDescription());
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(33, "\n\n            ");

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "content-grid");
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "left-column");
        builder.OpenComponent<StudentInformationPanel>(38);
        builder.AddComponentParameter(39, "Student", student);
        builder.CloseComponent();
        builder.AddMarkupContent(40, "\n                    ");
        builder.OpenComponent<StudentBarChartPanel>(41);
        builder.AddComponentParameter(42, "StudentId", StudentId);
        builder.AddComponentParameter(43, "Title", (string)Localizer["WeeklyAbsence"]);
        builder.CloseComponent();
        builder.AddMarkupContent(44, "\n                    ");
        builder.OpenComponent<StudentHeatMapPanel>(45);
        builder.AddComponentParameter(46, "StudentId", StudentId);
        builder.AddComponentParameter(47, "Title", (string)Localizer["AbsencePattern"]);
        builder.CloseComponent();
        builder.AddMarkupContent(48, "\n                    ");
        builder.OpenComponent<StudentNotesPanel>(49);
        builder.AddComponentParameter(50, "Student", student);
        builder.AddComponentParameter(51, "ShowVisibleFor", false);
        builder.AddComponentParameter(52, "ShowVisibleForCounselor", false);
        builder.AddComponentParameter(53, "IsInStudentContext", true);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(54, "\n\n                ");

        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "right-column");
        builder.OpenComponent<StudentAbsenceDistributionPanel>(57);
        builder.AddComponentParameter(58, "StudentId", StudentId);
        builder.CloseComponent();
        builder.AddMarkupContent(59, "\n                    ");
        builder.OpenComponent<AbsencePrCoursePanel>(60);
        builder.AddComponentParameter(61, "StudentId", StudentId);
        builder.AddComponentParameter(62, "Title", (string)Localizer["AbsencePerCourse"]);
        builder.CloseComponent();
        builder.AddMarkupContent(63, "\n                    ");
        builder.OpenComponent<AbsencePrActivityPanel>(64);
        builder.AddComponentParameter(65, "StudentId", StudentId);
        builder.AddComponentParameter(66, "Title", (string)Localizer["AbsencePerActivity"]);
        builder.CloseComponent();
        builder.AddMarkupContent(67, "\n                    ");
        builder.OpenComponent<RegisteredAbsencesPanel>(68);
        builder.AddComponentParameter(69, "student", student);
        // Reads the user name straight from UserAccess rather than from the StudentId field. After
        // any load, both hold the same value.
        builder.AddComponentParameter(70, "StudentId", UserAccess?.UserVariablesObject.UserName);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Subscribes before the first load so later state changes reload the student. LoadStudentData
    /// sets StudentId before its first await, so the first render already passes the ID to the
    /// panels even though the fetch is still pending.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        State.OnChange += HandleStateChange;
        HandleStateChange();
    }

    public void Dispose()
    {
        State.OnChange -= HandleStateChange;
    }

    /// <summary>
    /// Acts as the StateManager event handler and awaits the load. Whatever raises the event does
    /// not wait for it to finish.
    /// </summary>
    private async void HandleStateChange()
    {
        await LoadStudentData();
    }

    private async Task LoadStudentData()
    {
        // The version is taken before the blank-ID check, so a blank user name still makes any
        // in-flight fetch stale. That early return also skips the render call.
        var version = ++loadVersion;
        StudentId = UserAccess?.UserVariablesObject.UserName;
        if (string.IsNullOrWhiteSpace(StudentId)) return;

        try
        {
            var loaded = await Api.GetStudentInfoAsync(StudentId);
            // A newer load has started, so this result is dropped. The finally block below still
            // re-renders.
            if (version != loadVersion) return;
            student = loaded;
        }
        catch (Exception ex)
        {
            Notify.ShowErrorNotification(Localizer["ErrorLoadingStudent"], ex);
        }
        finally
        {
            // Runs whenever the try block was entered, including for fetches that were discarded
            // or failed.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Builds the header subtitle. It returns an empty string when there is no student. Otherwise
    /// it returns the login, followed by " | Education (start - end)" with both dates in the
    /// current culture's short date format when Education is not blank. Example: login abc1 with a
    /// blank Education gives just abc1.
    /// </summary>
    private string GetPageDescription()
    {
        if (student == null) return "";

        var courseInfo = string.IsNullOrWhiteSpace(student.Education) ? "" :
            $" | {student.Education} ({student.EducationStartDate:d} - {student.EducationEndDate:d})";

        return $"{student.CurrentStudentLogin}{courseInfo}";
    }
}
