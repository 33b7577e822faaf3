/*
 * Loads the school's missing-registration records for a date range and shows them in a sortable,
 * filterable grid inside a collapsible panel. The component subscribes to StateManager.OnChange
 * when it initializes and starts one load right away. Every later state change starts another
 * load. A version counter makes sure only the newest load updates the list and clears the loading
 * flag. BuildRenderTree wraps the grid and a count footer in a Panel. BuildColumns adds the
 * columns, including optional name and protocol-link columns.
 */
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Components.Panels
{
    public class ApprovedNoRegPanel : ComponentBase, IDisposable
    {
        [Inject] private TranslationService Localizer { get; set; } = default!;
        [Inject] private NotificationManager Notify { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private StateManager State { get; set; } = default!;
        [Inject] private AbsenceApiService Api { get; set; } = default!;

        [Parameter] public DateTime? StartDate { get; set; }
        [Parameter] public DateTime? EndDate { get; set; }
        [Parameter] public string? PageContext { get; set; }
        [Parameter] public bool ShowNames { get; set; } = true;
        [Parameter] public bool ShowProtocolLink { get; set; } = true;

        /// <summary>
        /// Starts as an empty list, so the first render shows an empty grid rather than failing on
        /// null.
        /// </summary>
        private List<MissingRegistration> _registrations = new();
        private bool _isLoading;
        /// <summary>
        /// Raised by each load. A load whose value no longer matches has been superseded.
        /// </summary>
        private int _loadVersion;

        protected override async Task OnInitializedAsync()
        {
            // Subscribing before the first load means a state change during that load starts a
            // newer load, which takes precedence.
            State.OnChange += HandleStateChange;
            HandleStateChange();
        }

        public void Dispose()
        {
            // Removes the handler added in OnInitializedAsync. Without this, the injected
            // StateManager would keep a reference to this component and keep starting loads after
            // it is gone.
            State.OnChange -= HandleStateChange;
        }

        private async void HandleStateChange()
        {
            // Starts the load without awaiting it, so the event handler returns at once. LoadData
            // catches its own exceptions.
            _ = LoadData();
        }

        private async Task LoadData()
        {
            // Example: state changes twice quickly, giving versions 1 and 2. If version 1's
            // response arrives after version 2 began, the check below discards it, and its finally
            // block skips the re-render, so only version 2 updates the list.
            var version = ++_loadVersion;
            _isLoading = true;
            try
            {
                // With no PageContext, "Headmaster" is used as the context for resolving the range
                // from the optional StartDate and EndDate.
                var (start, end) = State.GetDateRange(PageContext ?? "Headmaster", StartDate, EndDate);
                var response = await Api.GetSchoolApprovedNoRegAsync(start, end);
                if (version != _loadVersion)
                    return;
                // A null response becomes an empty list, so the panel shows its empty message.
                _registrations = response ?? new List<MissingRegistration>();
            }
            catch (Exception ex)
            {
                // On failure the previous list is kept, and the finally block still clears the
                // loading flag if this is the newest load.
                Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
            }
            finally
            {
                // Only the newest load clears the spinner and re-renders. An outdated load that
                // finishes later cannot hide the loading state of one still running.
                if (version == _loadVersion)
                {
                    _isLoading = false;
                    StateHasChanged();
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Panel>(0);
            builder.AddComponentParameter(1, "Title", Localizer["ApprovedNoRegistrations"]);
            builder.AddComponentParameter(2, "Icon", "fa fa-check-circle");
            builder.AddComponentParameter(3, "IsLoading", _isLoading);
            builder.AddComponentParameter(4, "LoadingText", Localizer["LoadingData"]);
            builder.AddComponentParameter(5, "IsEmpty", _registrations == null || _registrations.Count == 0);
            builder.AddComponentParameter(6, "EmptyMessage", Localizer["NoDataAvailable"]);
            builder.AddComponentParameter(7, "IsCollapsible", true);
            builder.AddComponentParameter(8, "PersistKey", "approved-no-registration");
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<TelerikGrid<MissingRegistration>>(10);
                content.AddComponentParameter(11, "Data", _registrations);
                content.AddComponentParameter(12, "Pageable", true);
                content.AddComponentParameter(13, "PageSize", 10);
                content.AddComponentParameter(14, "Sortable", true);
                content.AddComponentParameter(15, "Resizable", true);
                content.AddComponentParameter(16, "FilterMode", GridFilterMode.FilterMenu);
                content.AddComponentParameter(17, "Height", "500px");
                // Columns are built in BuildColumns, which reads ShowNames and ShowProtocolLink at
                // render time.
                content.AddAttribute(18, "GridColumns", (RenderFragment)BuildColumns);
                content.CloseComponent();

                // The footer sits after the grid inside the panel content. Its sequence numbers
                // start at 100 so they stay apart from the column numbers used in BuildColumns.
                content.OpenElement(100, "div");
                content.AddAttribute(101, "class", "panel-footer");
                content.OpenElement(103, "small");
                content.AddAttribute(104, "class", "text-muted");
                content.AddContent(106, Localizer["TotalStudentsShown"]);
                content.AddContent(107, ": ");
                // Shows the full list size, not the rows left after grid filtering or the current
                // page.
                content.AddContent(108, _registrations?.Count ?? 0);
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void BuildColumns(RenderTreeBuilder columns)
        {
            columns.OpenComponent<GridColumn>(19);
            // Binding the field to LastDate lets sorting and filtering work on the date value,
            // while the template shows it as day-month-year.
            columns.AddComponentParameter(20, "Field", "LastDate");
            columns.AddComponentParameter(21, "Title", Localizer["Date"]);
            columns.AddComponentParameter(22, "Width", "140px");
            columns.AddAttribute(23, "Template", (RenderFragment<object>)(context => cell =>
            {
                var item = context as MissingRegistration;
                cell.OpenElement(24, "span");
                cell.AddContent(26, item?.LastDate.ToString("dd-MM-yyyy"));
                cell.CloseElement();
            }));
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(28);
            columns.AddComponentParameter(29, "Title", Localizer["Time"]);
            columns.AddComponentParameter(30, "Width", "120px");
            // This column has no Field, so filtering is turned off. It joins StartTime and EndTime
            // with an en dash, for example "08:00–09:30".
            columns.AddComponentParameter(31, "Filterable", false);
            columns.AddAttribute(32, "Template", (RenderFragment<object>)(context => cell =>
            {
                var item = context as MissingRegistration;
                cell.OpenElement(33, "span");
                cell.AddContent(35, item?.StartTime);
                cell.AddMarkupContent(36, "–");
                cell.AddContent(37, item?.EndTime);
                cell.CloseElement();
            }));
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(39);
            columns.AddComponentParameter(40, "Field", "ActivityDisplayName");
            columns.AddComponentParameter(41, "Title", Localizer["Activity"]);
            columns.AddAttribute(42, "Template", (RenderFragment<object>)(context => cell =>
            {
                var item = context as MissingRegistration;
                cell.OpenElement(43, "a");
                // A relative link to the activity page. The visible text falls back to the raw
                // Activity value when ActivityDisplayName is null.
                cell.AddAttribute(44, "href", "activity/" + item?.Activity);
                cell.AddAttribute(45, "class", "grid-link");
                cell.AddContent(47, item?.ActivityDisplayName ?? item?.Activity);
                cell.CloseElement();
            }));
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(49);
            columns.AddComponentParameter(50, "Field", "ActivityShortDescription");
            columns.AddComponentParameter(51, "Title", Localizer["Description"]);
            columns.AddComponentParameter(52, "Width", "150px");
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(54);
            columns.AddComponentParameter(55, "Field", "ActivityType");
            columns.AddComponentParameter(56, "Title", Localizer["ActivityType"]);
            columns.AddComponentParameter(57, "Width", "150px");
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(59);
            columns.AddComponentParameter(60, "Field", "Course");
            columns.AddComponentParameter(61, "Title", Localizer["Course"]);
            columns.AddComponentParameter(62, "Width", "180px");
            columns.AddAttribute(63, "Template", (RenderFragment<object>)(context => cell =>
            {
                var item = context as MissingRegistration;
                // Rows with no course show an empty cell instead of a link with an empty target.
                if (item != null && !string.IsNullOrWhiteSpace(item.Course))
                {
                    cell.OpenElement(64, "a");
                    cell.AddAttribute(65, "href", "course/" + item.Course);
                    cell.AddAttribute(66, "class", "grid-link");
                    cell.AddContent(68, item.CourseDescription ?? item.Course);
                    cell.CloseElement();
                }
            }));
            columns.CloseComponent();

            // Name column is omitted entirely when ShowNames is false.
            if (ShowNames)
            {
                columns.OpenComponent<GridColumn>(69);
                columns.AddComponentParameter(70, "Field", "FullName");
                columns.AddComponentParameter(71, "Title", Localizer["Name"]);
                columns.AddComponentParameter(72, "Width", "200px");
                columns.CloseComponent();
            }

            columns.OpenComponent<GridColumn>(73);
            columns.AddComponentParameter(74, "Field", "Username");
            // The column is bound to the Username field but titled TeacherName.
            columns.AddComponentParameter(75, "Title", Localizer["TeacherName"]);
            columns.AddComponentParameter(76, "Width", "200px");
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(78);
            columns.AddComponentParameter(79, "Field", "HasRegister");
            columns.AddComponentParameter(80, "Title", Localizer["HasRegistered"]);
            columns.AddComponentParameter(81, "Width", "110px");
            columns.AddAttribute(82, "Template", (RenderFragment<object>)(context => cell =>
            {
                var item = context as MissingRegistration;
                cell.OpenElement(83, "span");
                // Only an explicit true shows Yes. False, or a context that is not a
                // MissingRegistration, shows No.
                cell.AddContent(85, item?.HasRegister == true ? Localizer["Yes"] : Localizer["No"]);
                cell.CloseElement();
            }));
            columns.CloseComponent();

            // The protocol link column is omitted entirely when ShowProtocolLink is false.
            if (ShowProtocolLink)
            {
                columns.OpenComponent<GridColumn>(86);
                columns.AddComponentParameter(87, "Title", Localizer["RegisterAbsence"]);
                columns.AddComponentParameter(88, "Width", "180px");
                columns.AddComponentParameter(89, "Filterable", false);
                columns.AddComponentParameter(90, "Sortable", false);
                columns.AddAttribute(91, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var item = context as MissingRegistration;
                    // Builds the protocol page query from the row's schedule event id, admin
                    // server id, Activity value and the LastDate in day-month-year form. The link
                    // opens in a new tab.
                    var href = "/Absence_protocol/Protocol.aspx?selectedID=" + item?.SkemaBegivenhed_ID
                        + "&selectedAdminServer=" + item?.SkemaBrikkerAdminServers_ID
                        + "&username=" + item?.Activity
                        + "&searchscope=Activity&currentday=" + item?.LastDate.ToString("dd-MM-yyyy");
                    cell.OpenElement(92, "a");
                    cell.AddAttribute(93, "href", href);
                    cell.AddAttribute(94, "target", "_blank");
                    cell.AddAttribute(95, "class", "btn btn-sm btn-outline-primary");
                    cell.AddMarkupContent(97, "<i class=\"bi bi-pencil-square\"></i> ");
                    cell.AddContent(98, Localizer["RegisterAbsence"]);
                    cell.CloseElement();
                }));
                columns.CloseComponent();
            }
        }
    }
}
