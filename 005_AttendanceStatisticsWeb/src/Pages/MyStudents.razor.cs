/*
 * Shows the students taught by the signed-in user in a grouped absence grid inside a Panel, sorted
 * by absence. Loading is driven by the shared StateManager: the page subscribes on initialization,
 * loads once, and reloads on every change after re-checking the access level. A version counter
 * discards results from loads overtaken by newer ones. Dispose removes the subscription.
 */
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ELDANOR.Common.Absence;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Pages;

[Route("/mystudents")]
public class MyStudents : ComponentBase, IDisposable
{
    [Inject] TranslationService Localizer { get; set; }
    [Inject] StateManager State { get; set; }
    [Inject] NotificationManager Notify { get; set; }
    [Inject] NavigationManager Navigation { get; set; }
    [Inject] UserAccessManager UserAccess { get; set; }
    [Inject] AbsenceApiService Api { get; set; }

    /// <summary>
    /// Starts as an empty list, not null, so the Count() check in the render works before the first
    /// load.
    /// </summary>
    private List<AbsenceData> students = new List<AbsenceData>();
    private bool isLoading = true;
    /// <summary>
    /// Each load takes the next value; a load whose value is no longer current discards its result.
    /// </summary>
    private int loadVersion;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, Localizer["MyStudents"]);
        }));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "page-container-fluid");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "row");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "col-12");

        builder.OpenComponent<PageHeader>(13);
        builder.AddComponentParameter(14, "Title", Localizer["StudentsYouHaveTaught"]);
        builder.AddComponentParameter(15, "ShowCalculationMode", false);
        builder.CloseComponent();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "page-header");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "header-left");
        builder.OpenElement(23, "h1");
        builder.AddContent(25, Localizer["StudentsYouHaveTaught"]);
        builder.CloseElement();
        builder.OpenElement(27, "p");
        builder.AddAttribute(28, "class", "page-description");
        builder.AddContent(30, Localizer["AllStudentsInYourActivities"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "row");
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "col-12");

        builder.OpenComponent<Panel>(38);
        builder.AddComponentParameter(39, "Title", Localizer["StudentsYouHaveTaught"]);
        builder.AddComponentParameter(40, "Icon", "bi bi-people");
        // The list is emptied at the start of each load, so while loading the Panel receives both
        // IsEmpty and IsLoading as true.
        builder.AddComponentParameter(41, "IsEmpty", students.Count() == 0);
        builder.AddComponentParameter(42, "IsLoading", isLoading);
        builder.AddComponentParameter(43, "ChildContent", (RenderFragment)(content =>
        {
            // Only Teacher, or Admin and above, see the grid; any other level gets the permission
            // message, separately from the redirect in HandleStateChange.
            if (UserAccess.UserAccessLevel == AccessLevel.Teacher ||
                UserAccess.UserAccessLevel >= AccessLevel.Admin)
            {
                content.OpenComponent<StudentAbsenceGrid>(44);
                content.AddComponentParameter(45, "Items", (IReadOnlyCollection<AbsenceData>)students);
                content.AddComponentParameter(46, "ShowActive", false);
                content.AddComponentParameter(47, "ContainerClass", "students-grid-container");
                content.AddComponentParameter(48, "Groupable", true);
                content.CloseComponent();
            }
            else
            {
                content.OpenElement(49, "div");
                content.AddAttribute(50, "class", "access-denied");
                content.OpenElement(52, "p");
                content.AddContent(54, Localizer["YouDontHavePermission"]);
                content.CloseElement();
                content.CloseElement();
            }
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Subscribe first, then load once for the current selection.
        State.OnChange += HandleStateChange;
        HandleStateChange();
    }

    public void Dispose()
    {
        State.OnChange -= HandleStateChange;
    }

    private async void HandleStateChange()
    {
        // Runs on each state change; users below Teacher are redirected to the base address and
        // loading is skipped.
        if (UserAccess.UserAccessLevel < AccessLevel.Teacher)
        {
            Navigation.NavigateTo("");
            return;
        }

        LoadMyStudents();
    }

    private async Task LoadMyStudents()
    {
        var version = ++loadVersion;
        isLoading = true;
        // Clearing before the request means a failed load leaves an empty grid rather than the
        // previous interval's students.
        students = new List<AbsenceData>();

        try
        {
            var interval = State.GetSelectedIntervalOrDefault();
            // Students are requested for the signed-in user's name over the selected interval,
            // with the active-only flag from the shared state.
            var result = await Api.GetTeacherAbsenceAsync(UserAccess.UserVariablesObject.UserName, 
                interval.FromDate, interval.ToDate, State.OnlyActive, true);
            if (version != loadVersion)
                return;
            // Highest absence first, ties by name: rows at 35%, 20% named B and 20% named A come
            // out as 35%, then A, then B.
            students = result.OrderByDescending(x => x.AbsencePercent).ThenBy(x => x.name).ToList();
        }
        catch (UnauthorizedAccessException)
        {
            // Access denied here only notifies; the user stays on the page with an empty list.
            Notify.ShowErrorNotification(Localizer["UnauthorizedAccess"]);
        }
        catch (Exception ex)
        {
            Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
        }
        finally
        {
            // Only the latest load clears the loading flag and re-renders, so an overtaken load
            // cannot hide the spinner of a newer one.
            if (version == loadVersion)
            {
                isLoading = false;
                StateHasChanged();
            }
        }
    }
}
