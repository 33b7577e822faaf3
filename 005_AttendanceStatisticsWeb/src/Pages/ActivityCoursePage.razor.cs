/*
 * Renders an activity/course detail page with a breadcrumb trail, a header showing the two route
 * values and a students panel that receives both ids with the page context "Activity". On
 * initialization the page subscribes to the shared StateManager's change event and then runs the
 * handler once itself. On each run, users below Teacher level are sent to the app root, and
 * everyone else gets the breadcrumb list rebuilt from the route values. Dispose removes the
 * subscription. Failures while building the breadcrumbs are reported through the notification
 * manager.
 */
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using AttendanceStatistics.Web.Components.Panels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ELDANOR.Common.Absence;
using ELDANOR.Data.Models.Absence;
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Localization;

namespace AttendanceStatistics.Web.Pages;

/// <summary>
/// The second route binds an optional third path segment to Graph.
/// </summary>
[Route("/activity/{ActivityId}/course/{CourseId}")]
[Route("/activity/{ActivityId}/course/{CourseId}/{Graph}")]
public class ActivityCoursePage : ComponentBase, IDisposable
{
    [Inject]
    private TranslationService Localizer { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private NotificationManager Notify { get; set; } = null!;

    [Inject]
    private UserAccessManager UserAccess { get; set; } = null!;

    [Inject]
    private StateManager State { get; set; } = null!;

    [Inject]
    private AbsenceApiService Api { get; set; } = null!;

    [Parameter]
    public string ActivityId { get; set; } = "";

    [Parameter]
    public string CourseId { get; set; } = "";

    [Parameter]
    public string? Graph { get; set; }

    private List<AbsenceData> _students = new();
    private List<Breadcrumb.BreadcrumbItem> _breadcrumbs = new();

    /// <summary>
    /// Sequence numbers must stay fixed per call site so the renderer can diff successive trees, so
    /// keep each literal unique and unchanged when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Localizer["ActivityCourse"])));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "page-container-fluid activity-course-page");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "row");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "col-12");

        builder.OpenComponent<Breadcrumb>(10);
        // The list object is passed as is, and LoadDataAsync replaces it wholesale instead of
        // mutating it.
        builder.AddComponentParameter(11, "Items", _breadcrumbs);
        builder.CloseComponent();

        builder.OpenComponent<PageHeader>(13);
        builder.AddComponentParameter(14, "Title", (string)Localizer["ActivityCourse"]);
        // These are the raw route values, so any percent-escapes are shown undecoded.
        builder.AddComponentParameter(15, "ExtraInfo", ActivityId + " - " + CourseId);
        builder.CloseComponent();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "content-sections");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "section-card");
        builder.OpenComponent<ActivityCourseStudentsPanel>(21);
        builder.AddComponentParameter(22, "ActivityId", ActivityId);
        builder.AddComponentParameter(23, "CourseId", CourseId);
        builder.AddComponentParameter(24, "PageContext", "Activity");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The page subscribes before the first manual call so that later state changes also
        // re-check access.
        State.OnChange += HandleStateChange;
        HandleStateChange();
    }

    public void Dispose()
    {
        State.OnChange -= HandleStateChange;
    }

    private async void HandleStateChange()
    {
        // This comparison relies on the AccessLevel enum's ordering, so every level below Teacher
        // is redirected.
        if (UserAccess.UserAccessLevel < AccessLevel.Teacher)
        {
            Navigation.NavigateTo("");
            return;
        }

        // LoadDataAsync has no await and catches its own exceptions, so it finishes synchronously
        // and the breadcrumbs are set before the first render.
        _ = LoadDataAsync();
    }

    private async Task LoadDataAsync()
    {
        try
        {
            // Route values may arrive percent-encoded; for example, "A%2FB" decodes to "A/B".
            var decodedActivityId = Uri.UnescapeDataString(ActivityId);
            var decodedCoursId = Uri.UnescapeDataString(CourseId);

            // The last crumb has no Url because it stands for the current page.
            _breadcrumbs = new List<Breadcrumb.BreadcrumbItem>
            {
                new() { Label = Localizer["Overview"], Url = "/" },
                new() { Label = Localizer["MyActivities"], Url = "/myactivities" },
                new() { Label = ActivityId, Url = $"/activity/{decodedActivityId}" },
                new() { Label = decodedCoursId }
            };

        }
        catch (UnauthorizedAccessException)
        {
            Notify.ShowErrorNotification(Localizer["UnauthorizedAccess"]);
            // After an access error the user is returned to the activity page.
            Navigation.SafeNavigateTo($"activity/{ActivityId}");
        }
        catch (Exception ex)
        {
            // Any other failure only notifies the user, so the previous breadcrumbs stay in place.
            Notify.ShowErrorNotification(Localizer["ErrorLoadingOverview"], ex);
        }
    }
}
