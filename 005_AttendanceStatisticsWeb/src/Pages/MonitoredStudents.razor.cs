/*
 * Renders the monitored-students page as a title, a header block with a description, and then
 * either a pageable MonitoredStudentsPanel or an access-denied message, depending on the user's
 * level when the render runs. Like the other pages, it subscribes to StateManager changes on
 * initialization and checks immediately. Users below Teacher are sent to the app root, where the
 * root route redirects them again. Because the render branch and the redirect use the same Teacher
 * threshold, the denied message covers any render that happens before that navigation takes
 * effect.
 */
using AttendanceStatistics.Web.Components.Panels;
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Pages;

[Route("/monitoredstudents")]
public class MonitoredStudents : ComponentBase, IDisposable
{
    [Inject]
    private StateManager State { get; set; } = null!;

    [Inject]
    private TranslationService Localizer { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private NotificationManager Notify { get; set; } = null!;

    [Inject]
    private UserAccessManager UserAccess { get; set; } = null!;

    /// <summary>
    /// This field is never read or written in the shown rendering or handlers.
    /// </summary>
    private List<AbsenceData> students = new List<AbsenceData>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Localizer["MonitoredStudents"])));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "page-container-fluid");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "row");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "col-12");

        builder.OpenComponent<PageHeader>(10);
        builder.AddComponentParameter(11, "Title", (string)Localizer["MonitoredStudents"]);
        builder.CloseComponent();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "page-header");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "header-left");
        builder.OpenElement(17, "h1");
        builder.AddContent(18, Localizer["MonitoredStudents"]);
        builder.CloseElement();
        builder.OpenElement(20, "p");
        builder.AddAttribute(21, "class", "page-description");
        builder.AddContent(22, Localizer["StudentsUnderSpecialMonitoring"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The Teacher threshold relies on AccessLevel ordering, so Teacher and every higher level
        // see the panel.
        if (UserAccess.UserAccessLevel >= ELDANOR.Common.Absence.AccessLevel.Teacher)
        {
            builder.OpenComponent<MonitoredStudentsPanel>(23);
            builder.AddComponentParameter(24, "Pageable", true);
            builder.CloseComponent();
        }
        else
        {
            // The fallback branch uses sequence numbers 25 to 28, which do not overlap the panel
            // branch, so the renderer can tell the two branches apart.
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "access-denied");
            builder.OpenElement(27, "p");
            builder.AddContent(28, Localizer["YouDontHavePermission"]);
            builder.CloseElement();
            builder.CloseElement();
        }

        // These close the col-12, row and page-container-fluid divs opened at the top, in reverse
        // order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The page subscribes first so that later access changes re-run the check, and then checks
        // the current state at once.
        State.OnChange += HandleStateChange;
        HandleStateChange();
    }

    public void Dispose()
    {
        // Removing the handler keeps the StateManager's event from holding a reference to a
        // disposed page and calling into it.
        State.OnChange -= HandleStateChange;
    }

    private async void HandleStateChange()
    {
        // Navigating to "" resolves to the app base, the "/" route, which then forwards by access
        // level.
        if (UserAccess.UserAccessLevel < ELDANOR.Common.Absence.AccessLevel.Teacher)
            Navigation.NavigateTo("");
    }
}
