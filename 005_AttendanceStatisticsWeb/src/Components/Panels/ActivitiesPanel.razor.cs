/*
 * Shows the teacher activities fetched from AbsenceApiService in a collapsible Telerik grid inside
 * a shared Panel. OnInitializedAsync subscribes to StateManager.OnChange, and every state change
 * reloads the list through LoadData. A version counter lets only the newest load store its result
 * and clear the loading flag. Clicking a row hands the activity name to the parent's callback when
 * one is bound, and otherwise navigates to that activity's page. Dispose removes the subscription.
 */
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Components.Panels;

public class ActivitiesPanel : ComponentBase, IDisposable
{
    [Inject] private TranslationService Localizer { get; set; } = null!;
    [Inject] private StateManager State { get; set; } = null!;
    [Inject] private NotificationManager Notify { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private UserAccessManager UserAccess { get; set; } = null!;
    [Inject] private AbsenceApiService Api { get; set; } = null!;

    /// <summary>
    /// Passed unchanged to GetTeacherActivitiesAsync on every load, and stays true when the parent
    /// does not set it.
    /// </summary>
    [Parameter] public bool OnlyActive { get; set; } = true;
    /// <summary>
    /// When a parent binds this, row clicks send it the activity name and no navigation happens.
    /// </summary>
    [Parameter] public EventCallback<string> OnActivityClick { get; set; }

    private bool isLoading = false;
    private List<TeacherActivity>? activities;
    /// <summary>
    /// Each load stamps itself with a new value, so a load that has been overtaken can tell that it
    /// is stale.
    /// </summary>
    private int loadVersion;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Panel>(0);
        builder.AddComponentParameter(1, "Title", Localizer["ActivitiesYouHaveTaught"]);
        builder.AddComponentParameter(2, "Icon", "bi bi-people");
        builder.AddComponentParameter(3, "IsLoading", isLoading);
        builder.AddComponentParameter(4, "LoadingText", Localizer["LoadingActivities"]);
        // Before the first load completes, activities is null, so the panel reports empty at the
        // same moment it reports loading.
        builder.AddComponentParameter(5, "IsEmpty", activities == null || !activities.Any());
        builder.AddComponentParameter(6, "EmptyMessage", Localizer["NoActivitiesFound"]);
        builder.AddComponentParameter(7, "IsCollapsible", true);
        builder.AddComponentParameter(8, "PersistKey", "my-activities");
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<TelerikGrid<TeacherActivity>>(10);
            content.AddComponentParameter(11, "Data", activities);
            content.AddComponentParameter(12, "Height", "400px");
            content.AddComponentParameter(13, "Pageable", true);
            content.AddComponentParameter(14, "PageSize", 10);
            content.AddComponentParameter(15, "Sortable", true);
            content.AddComponentParameter(16, "Groupable", false);
            content.AddComponentParameter(17, "FilterMode", GridFilterMode.FilterMenu);
            content.AddComponentParameter(18, "OnRowClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, HandleActivityClick));
            content.AddAttribute(19, "GridColumns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<GridColumn>(20);
                columns.AddComponentParameter(21, "Field", "Activity");
                columns.AddComponentParameter(22, "Title", Localizer["Activity"]);
                columns.AddComponentParameter(23, "Width", "100px");
                columns.CloseComponent();
                columns.AddMarkupContent(24, "\n            ");

                columns.OpenComponent<GridColumn>(25);
                columns.AddComponentParameter(26, "Field", "ActivityType");
                columns.AddComponentParameter(27, "Title", Localizer["ActivityType"]);
                columns.AddComponentParameter(28, "Width", "100px");
                columns.CloseComponent();
                columns.AddMarkupContent(29, "\n            ");

                columns.OpenComponent<GridColumn>(30);
                columns.AddComponentParameter(31, "Field", "Description");
                columns.AddComponentParameter(32, "Title", Localizer["Description"]);
                columns.CloseComponent();
                columns.AddMarkupContent(33, "\n            ");

                columns.OpenComponent<GridColumn>(34);
                columns.AddComponentParameter(35, "Field", "LastDate");
                columns.AddComponentParameter(36, "Title", Localizer["Date"]);
                columns.AddComponentParameter(37, "Width", "120px");
                // The template receives the row as object, so a failed cast gives null content
                // instead of throwing. The "d" format is the current culture's short date pattern.
                columns.AddAttribute(38, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var activity = context as TeacherActivity;
                    cell.AddContent(39, activity?.LastDate.ToString("d"));
                }));
                columns.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // The handler is subscribed before the first load so that no later state change is missed.
        // Dispose unsubscribes the same method.
        State.OnChange += HandleStateChange;
        HandleStateChange();
    }

    public void Dispose()
    {
        State.OnChange -= HandleStateChange;
    }

    private async void HandleStateChange()
    {
        // LoadData starts here without being awaited; it checks its own version and calls
        // StateHasChanged itself.
        LoadData();
    }

    private async Task LoadData()
    {
        // Example: load 1 starts, then load 2 starts, then load 1's response arrives; 1 != 2, so
        // it is dropped and the spinner stays until load 2 finishes.
        var version = ++loadVersion;
        isLoading = true;

        try
        {
            var result = await Api.GetTeacherActivitiesAsync(OnlyActive);
            if (version != loadVersion)
                return;
            activities = result;
        }
        catch (Exception ex)
        {
            // After a failure, activities keeps whatever the last successful load stored.
            Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
        }
        finally
        {
            // A stale load leaves isLoading alone, so a newer request in flight keeps the spinner
            // visible.
            if (version == loadVersion)
            {
                isLoading = false;
                StateHasChanged();
            }
        }
    }

    private async Task HandleActivityClick(GridRowClickEventArgs args)
    {
        if (args.Item is TeacherActivity activity)
        {
            var activityName = activity.Activity;
            // Rows with an empty or whitespace name do nothing.
            if (string.IsNullOrWhiteSpace(activityName))
                return;

            if (OnActivityClick.HasDelegate)
            {
                await OnActivityClick.InvokeAsync(activityName);
            }
            else
            {
                // EscapeDataString keeps the name as one route segment; for example "A/B 1"
                // becomes "activity/A%2FB%201".
                Navigation.SafeNavigateTo($"activity/{Uri.EscapeDataString(activityName)}");
            }
        }
    }
}
