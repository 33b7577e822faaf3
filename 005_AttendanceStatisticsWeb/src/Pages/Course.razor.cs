/*
 * Renders one course's attendance page for users at Teacher level or above, loading the course's
 * students and teacher activities for the globally selected interval. Each parameter set and each
 * StateManager change event takes the same path: an access check, rebuilding the printable report
 * list, then starting both data loads without waiting for them. The loads fill the two lists and
 * clear their loading flags, which the markup reads. The change subscription made in
 * OnInitializedAsync is removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AttendanceStatistics.Web.Components.Panels;
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Pages;

public partial class Course : ComponentBase, IDisposable
{
    [Parameter] public string CourseId { get; set; } = "";

    [Parameter] public string? Graph { get; set; }
    [Parameter] public bool ShowPresent { get; set; }

    [Inject] private TranslationService Localizer { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private NotificationManager Notify { get; set; } = default!;
    [Inject] private UserAccessManager UserAccess { get; set; } = default!;
    [Inject] private StateManager State { get; set; } = default!;
    [Inject] private AbsenceApiService Api { get; set; } = default!;

    private List<Breadcrumb.BreadcrumbItem> _breadcrumbs = [];

    private List<PrintableReport> _courseReports = [];

    private List<AbsenceData>? courseStudent;
    private List<TeacherActivity>? CourseActivities;

    /// <summary>
    /// Returns true when no Graph is given, so every graph shows, or when Graph equals the name
    /// ignoring case, e.g. "Students" matches "students".
    /// </summary>
    private bool Show(string graphName)
    {
        return string.IsNullOrWhiteSpace(Graph) ||
               string.Equals(Graph, graphName, StringComparison.OrdinalIgnoreCase);
    }

    protected override async Task OnInitializedAsync()
    {
        State.OnChange += HandleStateChange;
    }

    public void Dispose()
    {
        State.OnChange -= HandleStateChange;
    }

    /// <summary>
    /// It is async void so it can serve as the event handler. LoadData is started but not awaited,
    /// so this returns before any data arrives. Users below Teacher are sent to the app root
    /// instead.
    /// </summary>
    private async void HandleStateChange()
    {
        if (UserAccess.UserAccessLevel < ELDANOR.Common.Absence.AccessLevel.Teacher)
        {
            Navigation.NavigateTo("", false);
            return;
        }

        SetReports();

        LoadData();
    }

    /// <summary>
    /// Runs on first render and whenever CourseId, Graph or ShowPresent change, so a new course id
    /// reloads both lists.
    /// </summary>
    protected override void OnParametersSet()
    {
        HandleStateChange();
    }

    /// <summary>
    /// Builds the single course activities report. Its search object is the raw CourseId, not the
    /// unescaped form used for the API calls.
    /// </summary>
    private void SetReports()
    {
        _courseReports = new List<PrintableReport>
        {
            new PrintableReport
            {
                ReportKey = ReportKey.CourseActivitiesReport,
                NameKey = "PrintCourseDetailsReport",
                DescriptionKey = "PrintCourseDetailsReportDesc",
                SearchObject = CourseId
            }
        };

        StateHasChanged();
    }

    private async Task LoadData()
    {
        try
        {
            SetReports();
            // Unescapes percent-encoded text, e.g. "Math%20101" becomes "Math 101" before it is
            // sent to the API.
            var decodedCourseId = Uri.UnescapeDataString(CourseId);

            var interval =
                State.GetSelectedIntervalOrDefault("Global");

            // Încarcă studenții în background
            async Task LoadCourseStudents()
            {
                isLoadingCourseStudents = true;
                StateHasChanged();
                courseStudent = await Api.GetCourseStudentsAsync(
                    decodedCourseId, interval.FromDate, interval.ToDate, State.OnlyActive);
            }

            // The load runs through the component's dispatcher. ContinueWith may run elsewhere, so
            // the continuation calls InvokeAsync again before clearing the flag and rendering.
            // Faults in the loader are reported here because the task is not awaited and never
            // reaches the catch blocks below.
            _ = InvokeAsync(LoadCourseStudents)
                .ContinueWith(t => InvokeAsync(() =>
                {
                    isLoadingCourseStudents = false;
                    StateHasChanged();
                    if (t.IsFaulted)
                        Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], t.Exception);
                }));

            async Task LoadCoursedActivities()
            {
                isLoadingCourseActivites = true;
                StateHasChanged();
                CourseActivities = await Api.GetCourseActivitiesAsync(
                    decodedCourseId, interval.FromDate, interval.ToDate, State.OnlyActive);
            }

            // Same pattern for activities. Both loads are in flight at once, and each clears only
            // its own flag.
            _ = InvokeAsync(LoadCoursedActivities)
                .ContinueWith(t => InvokeAsync(() =>
                {
                    isLoadingCourseActivites = false;
                    StateHasChanged();
                    if (t.IsFaulted)
                        Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], t.Exception);
                }));
        }
        catch (UnauthorizedAccessException)
        {
            Notify.ShowErrorNotification(Localizer["UnauthorizedAccess"]);
            Navigation.NavigateTo("mycourses", false);
        }
        catch (Exception ex)
        {
            Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
        }
        finally
        {
            StateHasChanged();
        }
    }

    private bool isLoadingCourseStudents;
    private bool isLoadingCourseActivites;

    /// <summary>
    /// Navigates only when the clicked row holds a TeacherActivity, using its Activity value as the
    /// route segment.
    /// </summary>
    private void HandleActivityClick(GridRowClickEventArgs args)
    {
        if (args.Item is TeacherActivity activity)
        {
            Navigation.SafeNavigateTo($"activity/{activity.Activity}", false);
        }
    }
}
