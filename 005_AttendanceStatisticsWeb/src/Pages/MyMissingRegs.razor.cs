/*
 * Shows the missing attendance registrations returned by GetTeacherMissingRegistrationsAsync for
 * the globally selected date interval, as a pageable Telerik grid with a link on each row for
 * registering absence. The list is fetched when the component initializes and again on every
 * StateManager change, so picking a new interval reloads it. A version counter lets only the most
 * recent load replace the rows and hide the spinner. Users with an access level below zero see a
 * permission message instead, and are sent to the root path whenever a load is triggered.
 */
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Pages;

[Route("/mymissingregs")]
public class MyMissingRegs : ComponentBase, IDisposable
{
    [Inject] private TranslationService Localizer { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private NotificationManager Notify { get; set; } = default!;
    [Inject] private UserAccessManager UserAccess { get; set; } = default!;
    [Inject] private StateManager State { get; set; } = default!;
    [Inject] private AbsenceApiService Api { get; set; } = default!;

    /// <summary>
    /// Rows bound to the grid. Only a load that is still current replaces them, and a failed load
    /// leaves them unchanged.
    /// </summary>
    private List<MissingRegistration> missingRegs = new();
    /// <summary>
    /// Starts true so the first render shows the spinner, not the empty-state message, before any
    /// data has arrived.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Each load increments this and keeps its own copy, then compares the two after awaiting to
    /// tell whether a newer load has started in the meantime.
    /// </summary>
    private int loadVersion;

    /// <summary>
    /// The markup is built by hand. Each sequence number is a fixed literal tied to its position in
    /// the code, and Blazor's diff matches frames between renders by these numbers, so they must
    /// stay constant and must never be computed at runtime.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddContent(2, Localizer["MyMissingRegs"]);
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
        builder.AddComponentParameter(11, "Title", (string)Localizer["MyMissingRegs"]);
        builder.CloseComponent();
        builder.AddMarkupContent(12, "\n\n            ");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "page-header");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "header-left");
        builder.OpenElement(17, "h1");
        builder.AddContent(18, Localizer["MyMissingRegs"]);
        builder.CloseElement();
        builder.AddMarkupContent(19, "\n                    ");
        builder.OpenElement(20, "p");
        builder.AddAttribute(21, "class", "page-description");
        builder.AddContent(22, Localizer["ActivitiesWithMissingAttendanceRegistrations"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Access gate: a level of zero or more shows the content. The branches below then pick the
        // spinner, the grid or the empty-state message from isLoading and the row count.
        if (UserAccess.UserAccessLevel >= 0)
        {
            if (isLoading)
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "loading-container");
                builder.AddAttribute(25, "role", "status");
                builder.AddAttribute(26, "aria-label", Localizer["Loading"]);
                builder.OpenComponent<TelerikLoader>(27);
                builder.AddComponentParameter(28, "Size", "lg");
                builder.AddComponentParameter(29, "Type", LoaderType.ConvergingSpinner);
                builder.AddComponentParameter(30, "ThemeColor", "primary");
                builder.CloseComponent();
                builder.AddMarkupContent(31, "\n                        ");
                builder.OpenElement(32, "p");
                builder.AddAttribute(33, "class", "loading-text");
                builder.AddContent(34, Localizer["LoadingMissingRegistrations"]);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (missingRegs.Any())
            {
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "missing-regs-container");
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "summary-bar");
                builder.OpenElement(39, "strong");
                builder.AddContent(40, Localizer["TotalMissing"]);
                builder.AddContent(41, ":");
                builder.CloseElement();
                builder.AddContent(42, " ");
                // This is the count of all rows, not just the rows on the current grid page.
                builder.AddContent(43, missingRegs.Count);
                builder.AddMarkupContent(44, "\n                            ");
                builder.AddContent(45, Localizer["Registrations"]);
                builder.CloseElement();
                builder.AddMarkupContent(46, "\n\n                        ");

                // The grid pages its in-memory Data 20 rows at a time and sorts and filters that
                // data itself. Grouping is turned off.
                builder.OpenComponent<TelerikGrid<MissingRegistration>>(47);
                builder.AddComponentParameter(48, "Data", missingRegs);
                builder.AddComponentParameter(49, "Pageable", true);
                builder.AddComponentParameter(50, "PageSize", 20);
                builder.AddComponentParameter(51, "Sortable", true);
                builder.AddComponentParameter(52, "Groupable", false);
                builder.AddComponentParameter(53, "Resizable", true);
                builder.AddComponentParameter(54, "FilterMode", GridFilterMode.FilterMenu);
                // A row click goes to HandleRowClick, which opens the activity page for that row.
                builder.AddComponentParameter(55, "OnRowClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, HandleRowClick));
                builder.AddComponentParameter(56, "GridColumns", (RenderFragment)(columnsBuilder =>
                {
                    columnsBuilder.OpenComponent<GridColumn>(57);
                    // Field values are MissingRegistration property names that the grid resolves
                    // for sorting and filtering, so renaming a property means changing the
                    // matching string here.
                    columnsBuilder.AddComponentParameter(58, "Field", "LastDate");
                    columnsBuilder.AddComponentParameter(59, "Title", (string)Localizer["Date"]);
                    columnsBuilder.AddComponentParameter(60, "Width", "120px");
                    // The template replaces the default cell text so the date shows as yyyy-MM-dd
                    // with no time part. The column's Field still points at LastDate itself.
                    columnsBuilder.AddAttribute(61, "Template", (RenderFragment<object>)(context => dateBuilder =>
                    {
                        // Context arrives as object. If the cast fails, reg is null and the span
                        // renders empty.
                        var reg = context as MissingRegistration;
                        dateBuilder.OpenElement(62, "span");
                        dateBuilder.AddContent(63, reg?.LastDate.ToString("yyyy-MM-dd"));
                        dateBuilder.CloseElement();
                    }));
                    columnsBuilder.CloseComponent();
                    columnsBuilder.AddMarkupContent(64, "\n                                ");

                    columnsBuilder.OpenComponent<GridColumn>(65);
                    columnsBuilder.AddComponentParameter(66, "Field", "Activity");
                    columnsBuilder.AddComponentParameter(67, "Title", (string)Localizer["ActivityCode"]);
                    columnsBuilder.AddComponentParameter(68, "Width", "130px");
                    columnsBuilder.CloseComponent();
                    columnsBuilder.AddMarkupContent(69, "\n                                ");

                    columnsBuilder.OpenComponent<GridColumn>(70);
                    columnsBuilder.AddComponentParameter(71, "Field", "ActivityDisplayName");
                    columnsBuilder.AddComponentParameter(72, "Title", (string)Localizer["ActivityName"]);
                    columnsBuilder.CloseComponent();
                    columnsBuilder.AddMarkupContent(73, "\n                                ");

                    columnsBuilder.OpenComponent<GridColumn>(74);
                    columnsBuilder.AddComponentParameter(75, "Field", "Course");
                    columnsBuilder.AddComponentParameter(76, "Title", (string)Localizer["Course"]);
                    columnsBuilder.CloseComponent();
                    columnsBuilder.AddMarkupContent(77, "\n                                ");

                    columnsBuilder.OpenComponent<GridColumn>(78);
                    columnsBuilder.AddComponentParameter(79, "Field", "FullName");
                    columnsBuilder.AddComponentParameter(80, "Title", (string)Localizer["Student"]);
                    columnsBuilder.AddComponentParameter(81, "Width", "150px");
                    columnsBuilder.CloseComponent();
                    columnsBuilder.AddMarkupContent(82, "\n                                ");

                    columnsBuilder.OpenComponent<GridColumn>(83);
                    columnsBuilder.AddComponentParameter(84, "Field", "StartTime");
                    columnsBuilder.AddComponentParameter(85, "Title", (string)Localizer["Start"]);
                    columnsBuilder.AddComponentParameter(86, "Width", "80px");
                    columnsBuilder.CloseComponent();
                    columnsBuilder.AddMarkupContent(87, "\n                                ");

                    columnsBuilder.OpenComponent<GridColumn>(88);
                    columnsBuilder.AddComponentParameter(89, "Field", "EndTime");
                    columnsBuilder.AddComponentParameter(90, "Title", (string)Localizer["End"]);
                    columnsBuilder.AddComponentParameter(91, "Width", "80px");
                    columnsBuilder.CloseComponent();
                    columnsBuilder.AddMarkupContent(92, "\n                                ");

                    // This column has no Field, so sorting and filtering are turned off. It only
                    // holds the register-absence link.
                    columnsBuilder.OpenComponent<GridColumn>(93);
                    columnsBuilder.AddComponentParameter(94, "Title", (string)Localizer["RegisterAbsence"]);
                    columnsBuilder.AddComponentParameter(95, "Width", "200px");
                    columnsBuilder.AddComponentParameter(96, "Filterable", false);
                    columnsBuilder.AddComponentParameter(97, "Sortable", false);
                    columnsBuilder.AddAttribute(98, "Template", (RenderFragment<object>)(context => linkBuilder =>
                    {
                        var reg = context as MissingRegistration;
                        linkBuilder.OpenElement(99, "a");
                        // Query string for the protocol page: selectedID and selectedAdminServer
                        // take the row's SkemaBegivenhed_ID and SkemaBrikkerAdminServers_ID,
                        // username carries the Activity code, searchscope is fixed to Activity,
                        // and currentday is LastDate as yyyy-MM-dd. A null reg yields empty
                        // values.
                        linkBuilder.AddAttribute(100, "href",
                            "/Absence_protocol/Protocol.aspx?selectedID=" + reg?.SkemaBegivenhed_ID +
                            "&selectedAdminServer=" + reg?.SkemaBrikkerAdminServers_ID +
                            "&username=" + reg?.Activity +
                            "&searchscope=Activity&currentday=" + reg?.LastDate.ToString("yyyy-MM-dd"));
                        // Opens in a new browser tab and leaves this page in place.
                        linkBuilder.AddAttribute(101, "target", "_blank");
                        linkBuilder.AddAttribute(102, "style", "white-space:normal !important;");
                        linkBuilder.AddAttribute(103, "class", "btn btn-default");
                        linkBuilder.AddMarkupContent(104, "<i class=\"bi bi-pencil-square\"></i> ");
                        linkBuilder.AddContent(105, Localizer["RegisterAbsence"]);
                        linkBuilder.CloseElement();
                    }));
                    columnsBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // Shown once loading is done and the list is empty.
                builder.OpenElement(106, "div");
                builder.AddAttribute(107, "class", "no-data");
                builder.AddMarkupContent(108, "<i class=\"bi bi-check-circle no-data-icon\"></i>\n                        ");
                builder.AddContent(109, Localizer["AllRegistrationsComplete"]);
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "access-denied");
            builder.OpenElement(112, "p");
            builder.AddContent(113, Localizer["YouDontHavePermission"]);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Subscribes before the first load so that any later StateManager change triggers a reload.
    /// HandleStateChange does not await the load, so this method returns at once and the first
    /// render shows the spinner.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        State.OnChange += HandleStateChange;
        HandleStateChange();
    }

    /// <summary>
    /// Unsubscribes so StateManager stops calling this component's handler once the page is
    /// removed. Without this, every visit would leave one more handler attached.
    /// </summary>
    public void Dispose()
    {
        State.OnChange -= HandleStateChange;
    }

    /// <summary>
    /// Runs on init and on every state change. Users below access level zero are redirected to the
    /// root path, and everyone else triggers a reload. The load task is not awaited, so its result
    /// reaches the UI only through its own StateHasChanged call.
    /// </summary>
    private async void HandleStateChange()
    {
        if (UserAccess.UserAccessLevel < 0)
        {
            Navigation.NavigateTo("");
            return;
        }

        LoadMissingRegistrations();
    }

    /// <summary>
    /// Loads the rows for the interval selected under the Global key. Example: load A takes version
    /// 1, then a state change starts load B with version 2. When A returns, 1 != 2, so A's result
    /// is dropped and its finally leaves isLoading alone. Only B sets the rows and hides the
    /// spinner.
    /// </summary>
    private async Task LoadMissingRegistrations()
    {
        var version = ++loadVersion;
        isLoading = true;

        try
        {
            var filterInterval = State.GetSelectedIntervalOrDefault("Global");
            var fromDate = filterInterval.FromDate;
            var toDate = filterInterval.ToDate;

            var result = await Api.GetTeacherMissingRegistrationsAsync(fromDate, toDate);
            if (version != loadVersion)
                return;
            missingRegs = result;
        }
        catch (UnauthorizedAccessException)
        {
            Notify.ShowErrorNotification(Localizer["UnauthorizedAccess"]);
            Navigation.NavigateTo("");
        }
        catch (Exception ex)
        {
            // Any other failure shows an error that includes the exception and keeps the previous
            // rows.
            Notify.ShowErrorNotification(Localizer["ErrorLoadingMissingRegistrations"], ex);
        }
        finally
        {
            // Only the current load clears the spinner and re-renders. A stale load skips this
            // block, because a newer load still owns isLoading.
            if (version == loadVersion)
            {
                isLoading = false;
                StateHasChanged();
            }
        }
    }

    /// <summary>
    /// Rows without an Activity code are ignored. Otherwise this navigates through SafeNavigateTo
    /// to the activity route for that code.
    /// </summary>
    private void HandleRowClick(GridRowClickEventArgs args)
    {
        if (args.Item is MissingRegistration missingReg && !string.IsNullOrWhiteSpace(missingReg.Activity))
        {
            Navigation.SafeNavigateTo("activity/" + missingReg.Activity);
        }
    }
}
