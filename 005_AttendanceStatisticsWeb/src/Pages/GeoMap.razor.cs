/*
 * Renders the geographic distribution page: a spinner while data loads, then a map plus a paged,
 * sortable grid of user locations with color-coded absence percentages, or a no-data message when
 * nothing is available. On initialization the page subscribes to the shared StateManager's change
 * event and loads once. Every later change re-checks the user's access level and reloads for the
 * selected interval and active-only flag. A version counter lets only the most recent load store
 * data and clear the loading flag. Dispose removes the subscription.
 */
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using ELDANOR.Common.Absence;
using ELDANOR.Data.Models.Absence;
using GeoMapChart = AttendanceStatistics.Web.Components.Charts.GeoMap;

namespace AttendanceStatistics.Web.Pages;

/// <summary>
/// The page's markup comes entirely from the hand-written BuildRenderTree below.
/// </summary>
[Route("/geomap")]
public class GeoMap : ComponentBase, IDisposable
{
    [Inject] TranslationService Localizer { get; set; }
    [Inject] NavigationManager Navigation { get; set; }
    [Inject] NotificationManager Notify { get; set; }
    [Inject] UserAccessManager UserAccess { get; set; }
    [Inject] StateManager State { get; set; }
    [Inject] AbsenceApiService Api { get; set; }

    [Parameter] public DateTime? StartDate { get; set; }
    [Parameter] public DateTime? EndDate { get; set; }
    [Parameter] public string PageContext { get; set; }

    /// <summary>
    /// Starts true so the first render, which happens before the initial load can finish, shows the
    /// spinner instead of the no-data message.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Stays null until a load succeeds; a failed load keeps whatever the previous successful load
    /// stored.
    /// </summary>
    private List<UserLocation> geoData;
    /// <summary>
    /// Incremented at the start of each load; a load whose captured value no longer matches was
    /// overtaken by a newer one and must not touch geoData or isLoading.
    /// </summary>
    private int loadVersion;

    /// <summary>
    /// The sequence numbers passed to the builder are fixed literals per source position, which
    /// Blazor's diffing uses to match frames between renders; keep each one constant and unique
    /// when editing rather than computing them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, Localizer["GeographicDistribution"]);
        }));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "page-container-fluid geomap-page");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "row");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "col-12");

        builder.OpenComponent<PageHeader>(13);
        builder.AddComponentParameter(14, "Title", Localizer["GeographicDistribution"]);
        builder.AddComponentParameter(15, "ShowIntervalSelector", false);
        builder.AddComponentParameter(16, "ShowOnlyActive", false);
        builder.AddComponentParameter(17, "ShowCalculationMode", false);
        builder.CloseComponent();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "page-header");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "header-left");
        builder.OpenElement(25, "h1");
        builder.AddContent(27, Localizer["GeographicDistribution"]);
        builder.CloseElement();
        builder.OpenElement(29, "p");
        builder.AddAttribute(30, "class", "page-description");
        builder.AddContent(32, Localizer["StudentLocationsAndAbsenceRates"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Three exclusive states: loading, data present, and an else branch that covers both a
        // null list (no successful load yet) and an empty result.
        if (isLoading)
        {
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "loading-container");
            builder.AddAttribute(35, "role", "status");
            builder.AddAttribute(36, "aria-label", Localizer["Loading"]);
            builder.OpenComponent<TelerikLoader>(38);
            builder.AddComponentParameter(39, "Size", "lg");
            builder.AddComponentParameter(40, "Type", LoaderType.ConvergingSpinner);
            builder.AddComponentParameter(41, "ThemeColor", "primary");
            builder.CloseComponent();
            builder.OpenElement(43, "p");
            builder.AddAttribute(44, "class", "loading-text");
            builder.AddContent(46, Localizer["LoadingMapData"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (geoData != null && geoData.Count() > 0)
        {
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "content-grid");

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "map-section");
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "section-card");
            // The map and the statistics grid below are given the same list instance.
            builder.OpenComponent<GeoMapChart>(56);
            builder.AddComponentParameter(57, "Data", geoData);
            builder.AddComponentParameter(58, "Title", Localizer["StudentLocations"]);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Grid with Statistics
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "stats-section");
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "section-card");

            // The heading reads like "Location Statistics (42 Locations)" with localized words,
            // where 42 is geoData.Count.
            builder.OpenElement(66, "h3");
            builder.AddContent(68, Localizer["LocationStatistics"]);
            builder.AddContent(69, " (");
            builder.AddContent(70, geoData.Count);
            builder.AddMarkupContent(71, " ");
            builder.AddContent(72, Localizer["Locations"]);
            builder.AddMarkupContent(73, ")");
            builder.CloseElement();

            // Paging at 20 rows, sorting and the filter menus work over the in-memory list bound
            // as Data, with no further API calls.
            builder.OpenComponent<TelerikGrid<UserLocation>>(75);
            builder.AddComponentParameter(76, "Data", geoData);
            builder.AddComponentParameter(77, "Pageable", true);
            builder.AddComponentParameter(78, "PageSize", 20);
            builder.AddComponentParameter(79, "Sortable", true);
            builder.AddComponentParameter(80, "ShowColumnMenu", false);
            builder.AddComponentParameter(81, "FilterMode", GridFilterMode.FilterMenu);
            builder.AddComponentParameter(82, "GridColumns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<GridColumn>(83);
                // Field values are looked up by name on UserLocation, so they must match its
                // property names exactly as declared.
                columns.AddComponentParameter(84, "Field", "fullName");
                columns.AddComponentParameter(85, "Title", Localizer["Name"]);
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(87);
                columns.AddComponentParameter(88, "Field", "city");
                columns.AddComponentParameter(89, "Title", Localizer["City"]);
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(91);
                columns.AddComponentParameter(92, "Field", "zip");
                columns.AddComponentParameter(93, "Title", Localizer["PostalCode"]);
                columns.AddComponentParameter(94, "Width", "120px");
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(96);
                columns.AddComponentParameter(97, "Field", "AbsencePercentage");
                columns.AddComponentParameter(98, "Title", Localizer["AbsencePercent"]);
                columns.AddComponentParameter(99, "Width", "140px");
                // The template receives the row as object; a row that is not a UserLocation shows
                // 0%.
                columns.AddComponentParameter(100, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var data = context as UserLocation;
                    var percentage = data?.AbsencePercentage ?? 0;
                    // The comparisons are strict: a value exactly at HighThreshold gets
                    // medium-absence if it exceeds MediumThreshold, and a value at or below
                    // MediumThreshold gets no extra class.
                    var colorClass = percentage > (double)AttendanceStatistics.Web.Extensions.AbsenceClassification.HighThreshold ? "high-absence" :
                                percentage > (double)AttendanceStatistics.Web.Extensions.AbsenceClassification.MediumThreshold ? "medium-absence" : "";
                    cell.OpenElement(101, "span");
                    cell.AddAttribute(102, "class", "absence-percentage " + colorClass);
                    // "0.##" drops trailing zeros and keeps at most two decimals, so 12.5 prints
                    // as 12.5% and 7 as 7%.
                    cell.AddContent(104, percentage.ToString("0.##"));
                    cell.AddMarkupContent(105, "%");
                    cell.CloseElement();
                }));
                columns.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "no-data");
            builder.AddMarkupContent(109, "<i class=\"bi bi-geo-alt no-data-icon\"></i>\n                    ");
            builder.AddContent(110, Localizer["NoGeographicDataAvailable"]);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Subscribing first means later selection changes trigger reloads; the direct call
        // performs the initial access check and load.
        State.OnChange += HandleStateChange;
        HandleStateChange();
    }

    public void Dispose()
    {
        // Removing the handler stops the shared StateManager from calling back into this disposed
        // page.
        State.OnChange -= HandleStateChange;
    }

    private async void HandleStateChange()
    {
        // Checked on every state change, not only at startup; users below Teacher are sent to the
        // base address and no request is made.
        if (UserAccess.UserAccessLevel < AccessLevel.Teacher)
        {
            Navigation.NavigateTo("");
            return;
        }

        // The handler returns while the load runs; LoadGeoData reports its own errors and
        // re-renders itself.
        LoadGeoData();
    }

    private async Task LoadGeoData()
    {
        // Example: load 1 starts, the interval changes and load 2 starts; load 1's result then
        // arrives with version 1 against loadVersion 2 and is discarded.
        var version = ++loadVersion;
        isLoading = true;

        try
        {
            var interval = State.GetSelectedIntervalOrDefault();
            var data = await Api.GetGeoMapDataAsync(interval.FromDate, interval.ToDate, State.OnlyActive);
            // Returning here still runs the finally block, which sees the same mismatch and leaves
            // isLoading for the newer load to clear.
            if (version != loadVersion)
                return;
            geoData = data;
        }
        catch (UnauthorizedAccessException)
        {
            // When the API denies access, the user gets a notification and is navigated away; the
            // finally block still runs afterwards.
            Notify.ShowErrorNotification(Localizer["UnauthorizedAccess"]);
            Navigation.NavigateTo("");
        }
        catch (Exception ex)
        {
            // Any other failure only notifies, so the page then shows the previous data or the
            // no-data message.
            Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
        }
        finally
        {
            // Only the current load ends the spinner and re-renders. The call is explicit because
            // the load is started from the StateManager event rather than a UI event that would
            // re-render on its own.
            if (version == loadVersion)
            {
                isLoading = false;
                StateHasChanged();
            }
        }
    }
}
