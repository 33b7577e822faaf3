/*
 * Shows a filtered, sortable grid of students whose absence needs follow-up, and lets a teacher
 * message them one at a time or in bulk. The render tree is built by hand, and filter controls
 * call handlers that either reload data from AbsenceApiService (interval, activity, activity
 * types) or only re-filter the loaded list in memory (minimum percent and continuous days).
 * Loading starts when the state manager signals a change and goes interval, saved filter settings,
 * search lists, then follow-up data. Filter values and the grid sort are kept in browser local
 * storage, and the sort is restored once the grid first renders. Notes tooltips fetch lazily into
 * a per-student cache.
 */
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Text.Json;
using AttendanceStatistics.Web.Components.Dialogs;
using AttendanceStatistics.Web.Components.Popups;
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Services;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.DataSource;
using ELDANOR.Data.Models;
using ELDANOR.Data.Models.Absence;
using Student = AttendanceStatistics.Web.Models.Student;
using FollowupData = AttendanceStatistics.Web.Models.FollowupData;

namespace AttendanceStatistics.Web.Pages;

/// <summary>
/// Without a minimum access level of Teacher, HandleStateChange sends the user to the root URL
/// instead of loading data.
/// </summary>
[Route("/absencefollowup")]
public class AbsenceFollowUp : ComponentBase, IDisposable
{
    /// <summary>
    /// Starts true so the spinner shows until the first LoadFollowUpData finishes; RenderStudents
    /// and the grid only render once it is false.
    /// </summary>
    private bool _isLoading = true;

    /// <summary>
    /// Unfiltered result of the last API call; ApplyFilter derives _filteredStudents from it, and
    /// export and post-send updates read it directly.
    /// </summary>
    private List<FollowupData> _allFollowupData = [];

    [Inject]
    private ILocalStorageService LocalStorage { get; set; } = default!;
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject]
    private TranslationService Localizer { get; set; } = default!;
    [Inject]
    private NavigationManager Navigation { get; set; } = default!;
    [Inject]
    private NotificationManager Notify { get; set; } = default!;
    [Inject]
    private UserAccessManager UserAccess { get; set; } = default!;
    [Inject]
    private StateManager State { get; set; } = default!;
    [Inject]
    private AbsenceApiService Api { get; set; } = default!;

    private int _minAbsenceThreshold;  // Default to 0 to show all students, user can increase threshold
    private int _minContinuousDays;    // Default to 0 to show all students, user can increase threshold
    /// <summary>
    /// What the grid shows: _allFollowupData after the threshold filters, ordered by absence
    /// percent, highest first.
    /// </summary>
    private List<FollowupData> _filteredStudents = [];
    /// <summary>
    /// Bound two-way to the grid's SelectedItems; the two id lists below are recomputed from it on
    /// every access.
    /// </summary>
    private IEnumerable<FollowupData> _selectedFollowupItems = [];
    /// <summary>
    /// Login ids of the selected rows, with blank ones dropped; drives the bulk-action bar and its
    /// count.
    /// </summary>
    private List<string> _selectedStudentIds => _selectedFollowupItems
        .Select(s => s.StudieNR ?? "")
        .Where(id => !string.IsNullOrWhiteSpace(id))
        .ToList();
    /// <summary>
    /// Row ids of the selected rows with non-positive ids dropped; this is the list handed to the
    /// bulk message dialog and used to decide whether anything is selected.
    /// </summary>
    private List<int> _selectedStudentSliIds => _selectedFollowupItems
        .Select(s => s.SLI_ID)
        .Where(id => id > 0)
        .ToList();
    /// <summary>
    /// Replaced by the global interval in LoadReportIntervals when that interval exists in
    /// State.ReportIntervals.
    /// </summary>
    private ReportIntervalEnum _selectedInterval = ReportIntervalEnum.Magic;
    private List<string> _availableActivityTypes = [];
    private List<string> _selectedActivityTypes = [];
    private string? _selectedActivity;
    private List<SearchableItem> _availableActivities = [];
    /// <summary>
    /// Taken from local storage, or 0 when nothing is stored.
    /// </summary>
    private int _pageSize = 20;

    // Tooltip notes cache - sli_id -> notes list
    private Dictionary<int, List<NewNote>> _tooltipNotesCache = [];
    /// <summary>
    /// Ids whose notes are being fetched, so that repeated tooltip renders start only one request
    /// per student.
    /// </summary>
    private HashSet<int> _tooltipNotesLoading = [];

    // LocalStorage keys for persisting filter settings
    private const string StorageKeyMinPercent = "absenceFollowUp_minPercent";
    /// <summary>
    /// The three filter keys are written together by SaveFilterSettingsAsync and read by
    /// LoadFilterSettingsAsync; the page size key is only read here.
    /// </summary>
    private const string StorageKeyMinDays = "absenceFollowUp_minDays";
    private const string StorageKeyActivityTypes = "absenceFollowUp_activityTypes";
    private const string StorageKeyPageSize = "absenceFollowUp_pageSize";
    /// <summary>
    /// The sort keys are written or removed by OnGridStateChanged and read once by
    /// RestoreGridSortStateAsync.
    /// </summary>
    private const string StorageKeySortField = "absenceFollowUp_sortField";
    private const string StorageKeySortDirection = "absenceFollowUp_sortDirection";

    // Scoped CSS attribute of this page
    private const string CssScope = "b-sl4u55xu26";

    // Grid reference for setting sorts
    private TelerikGrid<FollowupData>? _gridRef;
    /// <summary>
    /// Makes sure the saved sort is applied only once per component instance, not on every render.
    /// </summary>
    private bool _gridStateRestored;

    /// <summary>
    /// The three divs opened after the header (container, row, col-12) are closed just before the
    /// dialogs, so the dialogs sit outside the page container. Sequence numbers are fixed per
    /// source position, and helpers reserve a small range after the number they receive.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Localizer["AbsenceFollowUp"])));
        builder.CloseComponent();

        OpenScopedElement(builder, 4, "div", "page-container-fluid absence-followup-page");
        OpenScopedElement(builder, 7, "div", "row");
        OpenScopedElement(builder, 10, "div", "col-12");

        builder.OpenComponent<PageHeader>(13);
        builder.AddComponentParameter(14, "Title", Localizer["AbsenceFollowUp"]);
        builder.CloseComponent();

        OpenScopedElement(builder, 16, "div", "page-header");
        OpenScopedElement(builder, 19, "div", "header-left");
        OpenScopedElement(builder, 22, "h1");
        builder.AddContent(24, Localizer["AbsenceFollowUp"]);
        builder.CloseElement();
        OpenScopedElement(builder, 26, "p", "page-description");
        builder.AddContent(29, Localizer["StudentsRequiringAbsenceFollowup"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Filters render in both states so users can change them while data loads.
        RenderFilters(builder);

        if (_isLoading)
        {
            RenderLoading(builder);
        }
        else
        {
            RenderStudents(builder);
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        RenderDialogs(builder);
    }

    /// <summary>
    /// Only interval, activity types and activity trigger a server reload; the two numeric filters
    /// re-filter in memory. Sequence gaps such as 68 to 77 leave room for the eight numbers
    /// RenderNumericFilter uses.
    /// </summary>
    private void RenderFilters(RenderTreeBuilder builder)
    {
        OpenScopedElement(builder, 31, "div", "filter-section");
        OpenScopedElement(builder, 34, "div", "filter-card");

        // Report interval
        OpenScopedElement(builder, 37, "div", "filter-item");
        RenderLabel(builder, 40, Localizer["ReportInterval"]);
        builder.OpenComponent<TelerikDropDownList<ReportInterval, ReportIntervalEnum>>(44);
        builder.AddComponentParameter(45, "Data", State.ReportIntervals);
        builder.AddComponentParameter(46, "ValueField", "Type");
        builder.AddComponentParameter(47, "Width", "200px");
        // OnChange fires after the bound ValueChanged has already stored the new interval in
        // _selectedInterval, so the reload uses the new value.
        builder.AddComponentParameter(48, "OnChange", EventCallback.Factory.Create<object>(this, OnIntervalChanged));
        builder.AddComponentParameter(49, "Value", _selectedInterval);
        builder.AddComponentParameter(50, "ValueChanged", EventCallback.Factory.Create<ReportIntervalEnum>(this, value => _selectedInterval = value));
        builder.AddComponentParameter(51, "ValueExpression", (Expression<Func<ReportIntervalEnum>>)(() => _selectedInterval));
        builder.AddAttribute(52, "ItemTemplate", IntervalTemplate(53));
        builder.AddAttribute(56, "ValueTemplate", IntervalTemplate(57));
        builder.CloseComponent();
        builder.CloseElement();

        // Minimum absence percent
        OpenScopedElement(builder, 61, "div", "filter-item");
        RenderLabel(builder, 64, Localizer["MinimumAbsencePercent"]);
        // Range 0 to 100 in steps of 5; 0 turns the filter off in ApplyFilter.
        RenderNumericFilter(builder, 68, _minAbsenceThreshold, OnMinPercentChanged, 100, 5);
        builder.CloseElement();

        // Minimum continuous days
        OpenScopedElement(builder, 77, "div", "filter-item");
        RenderLabel(builder, 80, Localizer["MinimumContinuousDays"]);
        // Range 0 to 365 in steps of 1; 0 turns the filter off.
        RenderNumericFilter(builder, 84, _minContinuousDays, OnContinuousDaysChanged, 365, 1);
        builder.CloseElement();

        // Activity types
        OpenScopedElement(builder, 93, "div", "filter-item");
        RenderLabel(builder, 96, Localizer["SearchByActivityType"]);
        builder.OpenComponent<TelerikMultiSelect<string, string>>(100);
        builder.AddComponentParameter(101, "Data", _availableActivityTypes);
        builder.AddComponentParameter(102, "Placeholder", Localizer["SelectActivityTypes"]);
        builder.AddComponentParameter(103, "Width", "250px");
        // AutoClose false keeps the list open so several types can be picked; OnChange then
        // reloads with the whole selection.
        builder.AddComponentParameter(104, "AutoClose", false);
        builder.AddComponentParameter(105, "OnChange", EventCallback.Factory.Create<object>(this, OnActivityTypesChanged));
        builder.AddComponentParameter(106, "Value", _selectedActivityTypes);
        builder.AddComponentParameter(107, "ValueChanged", EventCallback.Factory.Create<List<string>>(this, value => _selectedActivityTypes = value));
        builder.AddComponentParameter(108, "ValueExpression", (Expression<Func<List<string>>>)(() => _selectedActivityTypes));
        builder.CloseComponent();
        builder.CloseElement();

        // Activity
        OpenScopedElement(builder, 110, "div", "filter-item");
        RenderLabel(builder, 113, Localizer["SearchByActivity"]);
        builder.OpenComponent<TelerikComboBox<SearchableItem, string>>(117);
        builder.AddComponentParameter(118, "Data", _availableActivities);
        builder.AddComponentParameter(119, "Value", _selectedActivity);
        // The handler stores the new login and reloads; clearing the box gives null, which leaves
        // only the activity types to decide whether anything is fetched.
        builder.AddComponentParameter(120, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSelectedActivityChanged));
        builder.AddComponentParameter(121, "TextField", "Displayname");
        builder.AddComponentParameter(122, "ValueField", "Login");
        builder.AddComponentParameter(123, "Filterable", true);
        builder.AddComponentParameter(124, "ShowClearButton", true);
        builder.AddComponentParameter(125, "Placeholder", Localizer["SelectActivity"]);
        builder.AddComponentParameter(126, "Width", "300px");
        builder.AddAttribute(127, "ItemTemplate", (RenderFragment<SearchableItem>)(activity => itemBuilder =>
        {
            OpenScopedElement(itemBuilder, 128, "div");
            itemBuilder.OpenElement(130, "div");
            itemBuilder.AddAttribute(131, "style", "font-weight: bold;");
            itemBuilder.AddAttribute(132, CssScope);
            itemBuilder.AddContent(133, activity.Displayname);
            itemBuilder.CloseElement();
            // The login line is shown only when it differs from the display name, ignoring case,
            // so "abc" and "ABC" give one line.
            if (!activity.Displayname.Equals(activity.Login, StringComparison.OrdinalIgnoreCase))
            {
                OpenScopedElement(itemBuilder, 134, "span");
                itemBuilder.AddContent(136, activity.Login);
                itemBuilder.CloseElement();
            }
            itemBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Used for both the dropdown items and the selected value, with different base sequences (53
    /// and 57), so each use takes sequence and sequence + 2. The text is the localized name of the
    /// enum member.
    /// </summary>
    private RenderFragment<ReportInterval> IntervalTemplate(int sequence) => interval => itemBuilder =>
    {
        OpenScopedElement(itemBuilder, sequence, "span");
        itemBuilder.AddContent(sequence + 2, Localizer[interval.Type.ToString()]);
        itemBuilder.CloseElement();
    };

    /// <summary>
    /// Takes sequence through sequence + 7; callers must leave that range free. The N0 format shows
    /// whole numbers only.
    /// </summary>
    private void RenderNumericFilter(RenderTreeBuilder builder, int sequence, int value, Action<int> onChanged, int max, int step)
    {
        builder.OpenComponent<TelerikNumericTextBox<int>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", value);
        builder.AddComponentParameter(sequence + 2, "ValueChanged", EventCallback.Factory.Create<int>(this, onChanged));
        builder.AddComponentParameter(sequence + 3, "Min", 0);
        builder.AddComponentParameter(sequence + 4, "Max", max);
        builder.AddComponentParameter(sequence + 5, "Step", step);
        builder.AddComponentParameter(sequence + 6, "Format", "N0");
        builder.AddComponentParameter(sequence + 7, "Width", "120px");
        builder.CloseComponent();
    }

    /// <summary>
    /// Marked as a status region with a localized label so assistive tools announce the loading
    /// state.
    /// </summary>
    private void RenderLoading(RenderTreeBuilder builder)
    {
        builder.OpenElement(137, "div");
        builder.AddAttribute(138, "class", "loading-container");
        builder.AddAttribute(139, "role", "status");
        builder.AddAttribute(140, "aria-label", Localizer["Loading"]);
        builder.AddAttribute(141, CssScope);
        RenderLoader(builder, 142, "lg");
        OpenScopedElement(builder, 147, "p", "loading-text");
        builder.AddContent(150, Localizer["LoadingStudents"]);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The count in the heading is the filtered count, not the number the API returned.
    /// </summary>
    private void RenderStudents(RenderTreeBuilder builder)
    {
        OpenScopedElement(builder, 151, "div", "grid-section");
        OpenScopedElement(builder, 154, "div", "section-card");

        OpenScopedElement(builder, 157, "div", "section-header");
        OpenScopedElement(builder, 160, "h3");
        builder.AddContent(162, Localizer["StudentsRequiringFollowup"]);
        builder.AddContent(163, " (");
        builder.AddContent(164, _filteredStudents.Count);
        builder.AddContent(165, ")");
        builder.CloseElement();

        OpenScopedElement(builder, 167, "div", "bulk-actions");
        // The bulk bar appears only when at least one selected row has a non-blank login.
        if (_selectedStudentIds.Any())
        {
            OpenScopedElement(builder, 170, "span", "selected-count");
            builder.AddContent(173, _selectedStudentIds.Count);
            builder.AddContent(174, " ");
            builder.AddContent(175, Localizer["Selected"]);
            builder.CloseElement();

            builder.OpenElement(177, "button");
            builder.AddAttribute(178, "class", "k-button k-button-solid k-button-solid-base");
            builder.AddAttribute(179, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BulkSendMessage));
            builder.AddAttribute(180, CssScope);
            builder.AddMarkupContent(181, $"<span class=\"bi bi-envelope\" {CssScope}></span> ");
            builder.AddContent(182, Localizer["SendMessage"]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // The grid and the shared tooltips exist only when some student passes the filters;
        // otherwise an empty-state message shows and _gridRef stays null.
        if (_filteredStudents.Any())
        {
            RenderGrid(builder);
            RenderTooltips(builder);
        }
        else
        {
            OpenScopedElement(builder, 327, "div", "no-data");
            builder.AddMarkupContent(330, $"<i class=\"bi bi-people no-data-icon\" {CssScope}></i> ");
            builder.AddContent(331, Localizer["NoStudentsRequireFollowup"]);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Virtual scrolling with a fixed 400px height and 40px rows renders only the visible rows.
    /// Grid sort changes go to OnGridStateChanged for persistence.
    /// </summary>
    private void RenderGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikGrid<FollowupData>>(183);
        builder.AddComponentParameter(184, "Data", _filteredStudents);
        builder.AddComponentParameter(185, "ScrollMode", GridScrollMode.Virtual);
        builder.AddComponentParameter(186, "Height", "400px");
        builder.AddComponentParameter(187, "Sortable", true);
        builder.AddComponentParameter(188, "Resizable", true);
        builder.AddComponentParameter(189, "RowHeight", 40m);
        builder.AddComponentParameter(190, "FilterMode", GridFilterMode.FilterMenu);
        builder.AddComponentParameter(191, "SelectionMode", GridSelectionMode.Multiple);
        builder.AddComponentParameter(192, "OnRowClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, HandleStudentClick));
        builder.AddComponentParameter(193, "OnStateChanged", EventCallback.Factory.Create<GridStateEventArgs<FollowupData>>(this, OnGridStateChanged));
        builder.AddComponentParameter(194, "SelectedItems", _selectedFollowupItems);
        builder.AddComponentParameter(195, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<FollowupData>>(this, value => _selectedFollowupItems = value));
        builder.AddAttribute(196, "GridColumns", (RenderFragment)RenderColumns);
        // Captures the grid instance so OnAfterRenderAsync can restore the saved sort through
        // GetState and SetStateAsync.
        builder.AddComponentReferenceCapture(273, component => _gridRef = (TelerikGrid<FollowupData>)component);
        builder.CloseComponent();
    }

    private void RenderColumns(RenderTreeBuilder columns)
    {
        columns.OpenComponent<GridCheckboxColumn>(197);
        columns.AddComponentParameter(198, "SelectAll", true);
        columns.AddComponentParameter(199, "Width", "50px");
        columns.CloseComponent();

        columns.OpenComponent<GridColumn>(201);
        columns.AddComponentParameter(202, "Field", "FullName");
        columns.AddComponentParameter(203, "Title", Localizer["FullName"]);
        columns.AddAttribute(204, "Template", (RenderFragment<object>)RenderNameCell);
        columns.CloseComponent();

        columns.OpenComponent<GridColumn>(224);
        columns.AddComponentParameter(225, "Field", "AbsencePercent");
        columns.AddComponentParameter(226, "Title", Localizer["AbsencePercent"]);
        columns.AddComponentParameter(227, "Width", "140px");
        columns.AddAttribute(228, "Template", (RenderFragment<object>)RenderAbsenceBadge);
        columns.CloseComponent();

        columns.OpenComponent<GridColumn>(235);
        columns.AddComponentParameter(236, "Field", "ContinoiusAbsenceDays");
        columns.AddComponentParameter(237, "Title", Localizer["ContinuousAbsenceDays"]);
        columns.AddComponentParameter(238, "Width", "160px");
        columns.CloseComponent();

        // The internship column is added only when ApplyFilter found at least one filtered row
        // with a non-blank code.
        if (_hasInternshipCategoryCode)
        {
            columns.OpenComponent<GridColumn>(239);
            columns.AddComponentParameter(240, "Field", "InternshipCategoryCode");
            columns.AddComponentParameter(241, "Title", Localizer["InternshipCategoryCode"]);
            columns.AddComponentParameter(242, "Width", "170px");
            columns.CloseComponent();
        }

        columns.OpenComponent<GridColumn>(243);
        columns.AddComponentParameter(244, "Field", "LastMsgSent");
        columns.AddComponentParameter(245, "Title", Localizer["LastMessageSent"]);
        columns.AddComponentParameter(246, "Width", "170px");
        columns.AddAttribute(247, "Template", (RenderFragment<object>)RenderLastMessageCell);
        columns.CloseComponent();

        columns.OpenComponent<GridColumn>(253);
        columns.AddComponentParameter(254, "Width", "250px");
        columns.AddComponentParameter(255, "Title", Localizer["Actions"]);
        columns.AddAttribute(256, "Template", (RenderFragment<object>)RenderActionsCell);
        columns.CloseComponent();
    }

    /// <summary>
    /// Grid templates get the row as object, so the cast can give null, and each use below checks
    /// for that. A student with notes gets an icon whose id is target-{SLI_ID} and its own tooltip
    /// aimed at that id. A be-aware note gets a class-marked icon served by the shared tooltip in
    /// RenderTooltips.
    /// </summary>
    private RenderFragment RenderNameCell(object context) => cell =>
    {
        var item = context as FollowupData;
        OpenScopedElement(cell, 205, "span");
        cell.AddContent(207, item?.FullName);
        cell.CloseElement();

        if (item?.hasNotes == true)
        {
            cell.AddMarkupContent(208, $"<span {CssScope}>&nbsp;</span>");
            cell.OpenElement(209, "i");
            cell.AddAttribute(210, "class", "bi bi-sticky-fill text-warning note-icon");
            // Both the id and the data-sli-id attribute carry the row id: the id is the tooltip
            // target, and the data attribute reaches the template through TryGetTooltipSliId.
            cell.AddAttribute(211, "id", $"target-{item.SLI_ID}");
            cell.AddAttribute(211, "data-sli-id", item.SLI_ID);
            cell.AddAttribute(212, CssScope);
            cell.CloseElement();

            cell.OpenComponent<TelerikTooltip>(213);
            cell.AddComponentParameter(214, "TargetSelector", $"#target-{item.SLI_ID}");
            cell.AddComponentParameter(215, "Position", TooltipPosition.Right);
            cell.AddComponentParameter(216, "Width", "320px");
            cell.AddAttribute(217, "Template", (RenderFragment<TooltipTemplateContext>)RenderNotesTooltip);
            cell.CloseComponent();
        }

        if (item != null && !string.IsNullOrWhiteSpace(item.BeAwareNote))
        {
            cell.OpenElement(218, "span");
            cell.AddAttribute(219, "class", "beaware-tooltip-target");
            cell.AddAttribute(220, "data-sli-id", item.SLI_ID);
            cell.AddAttribute(221, CssScope);
            cell.AddMarkupContent(222, $"<i class=\"bi bi-exclamation-triangle-fill text-danger note-icon\" {CssScope}></i>");
            cell.CloseElement();
        }
    };

    /// <summary>
    /// Picks a CSS level by comparing against the AbsenceClassification thresholds from highest to
    /// lowest. Missing rows count as 0. The "0.##" format keeps at most two decimals, so 12.345
    /// shows as "12.35%" and 10 as "10%".
    /// </summary>
    private static RenderFragment RenderAbsenceBadge(object context) => cell =>
    {
        var percent = (context as FollowupData)?.AbsencePercent ?? 0f;
        var level = percent >= (float)AbsenceClassification.CriticalThreshold ? "critical" : percent >= (float)AbsenceClassification.HighThreshold ? "high" : percent >= (float)AbsenceClassification.MediumThreshold ? "medium" : "low";
        cell.OpenElement(229, "span");
        cell.AddAttribute(230, "class", "absence-badge " + level);
        cell.AddAttribute(231, CssScope);
        cell.AddContent(232, percent.ToString("0.##"));
        cell.AddContent(233, "%");
        cell.CloseElement();
    };

    /// <summary>
    /// Empty cell when no message was sent; otherwise a local date and time with the sender name as
    /// hover text.
    /// </summary>
    private static RenderFragment RenderLastMessageCell(object context) => cell =>
    {
        if (context is FollowupData item && item.LastMsgSent.HasValue)
        {
            cell.OpenElement(248, "span");
            cell.AddAttribute(249, "title", item.LastMsgSentBy);
            cell.AddAttribute(250, CssScope);
            cell.AddContent(251, item.LastMsgSent.Value.ToString("dd/MM/yyyy HH:mm"));
            cell.CloseElement();
        }
    };

    /// <summary>
    /// The buttons capture the row from the closure; a null row makes their clicks do nothing.
    /// </summary>
    private RenderFragment RenderActionsCell(object context) => cell =>
    {
        var item = context as FollowupData;
        OpenScopedElement(cell, 257, "div", "action-buttons");
        RenderActionButton(cell, 260, Localizer["SendMessage"], "bi bi-envelope", () =>
        {
            if (item != null)
            {
                ShowSmsPopup(item);
            }
        });
        RenderActionButton(cell, 267, Localizer["ViewStudent"], "bi bi-person", () =>
        {
            if (item != null)
            {
                ViewStudent(item);
            }
        });
        cell.CloseElement();
    };

    /// <summary>
    /// Takes sequence through sequence + 5; the two action buttons start at 260 and 267 so their
    /// ranges do not overlap.
    /// </summary>
    private void RenderActionButton(RenderTreeBuilder builder, int sequence, string title, string icon, Action onClick)
    {
        builder.OpenElement(sequence, "button");
        builder.AddAttribute(sequence + 1, "class", "k-button k-button-sm k-button-flat-primary");
        builder.AddAttribute(sequence + 2, "title", title);
        builder.AddAttribute(sequence + 3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(sequence + 4, CssScope);
        builder.AddMarkupContent(sequence + 5, $"<span class=\"{icon}\" {CssScope}></span>");
        builder.CloseElement();
    }

    /// <summary>
    /// These tooltips match elements by class; the be-aware icons in RenderNameCell carry the
    /// beaware-tooltip-target class and a data-sli-id attribute for this purpose.
    /// </summary>
    private void RenderTooltips(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikTooltip>(274);
        builder.AddComponentParameter(275, "TargetSelector", ".notes-tooltip-target");
        builder.AddComponentParameter(276, "Position", TooltipPosition.Right);
        builder.AddComponentParameter(277, "Width", "320px");
        builder.AddAttribute(278, "Template", (RenderFragment<TooltipTemplateContext>)RenderNotesTooltip);
        builder.CloseComponent();

        builder.OpenComponent<TelerikTooltip>(311);
        builder.AddComponentParameter(312, "TargetSelector", ".beaware-tooltip-target");
        builder.AddComponentParameter(313, "Position", TooltipPosition.Right);
        builder.AddComponentParameter(314, "Width", "280px");
        builder.AddAttribute(315, "Template", (RenderFragment<TooltipTemplateContext>)RenderBeAwareTooltip);
        builder.CloseComponent();
    }

    /// <summary>
    /// Reads the sli-id data attribute of the hovered element. A missing attribute becomes "",
    /// which fails the parse, so callers render nothing.
    /// </summary>
    private static bool TryGetTooltipSliId(TooltipTemplateContext tooltipContext, out int sliId)
    {
        var sliIdText = tooltipContext.DataAttributes?.GetValueOrDefault("sli-id") ?? "";
        return int.TryParse(sliIdText, out sliId);
    }

    /// <summary>
    /// Three outcomes: cached notes are listed with dates, a cached empty list shows "no notes",
    /// and a miss starts one background fetch and shows a spinner. The fetch later calls
    /// StateHasChanged, and this template then renders the cached notes. A failed fetch is cached
    /// as empty, so it is not retried until the interval changes.
    /// </summary>
    private RenderFragment RenderNotesTooltip(TooltipTemplateContext tooltipContext) => tip =>
    {
        if (!TryGetTooltipSliId(tooltipContext, out var noteSliId))
        {
            return;
        }

        // The student is looked up only for the heading; if the row has left the filtered list,
        // the heading shows no name.
        var student = _filteredStudents.FirstOrDefault(s => s.SLI_ID == noteSliId);
        if (_tooltipNotesCache.TryGetValue(noteSliId, out var notes))
        {
            if (notes.Any())
            {
                OpenScopedElement(tip, 279, "div", "notes-tooltip-content");
                OpenScopedElement(tip, 282, "strong");
                tip.AddContent(284, Localizer["ShowingNotesFor"]);
                tip.AddContent(285, " ");
                tip.AddContent(286, student?.FullName);
                tip.CloseElement();
                tip.AddMarkupContent(287, $"<hr {CssScope}>");
                foreach (var note in notes)
                {
                    OpenScopedElement(tip, 288, "div", "tooltip-note-item");
                    OpenScopedElement(tip, 291, "small", "text-muted");
                    tip.AddContent(294, note.notedate.ToString("dd/MM/yyyy"));
                    tip.CloseElement();
                    tip.AddMarkupContent(295, $"<br {CssScope}>");
                    tip.AddContent(296, note.text);
                    tip.CloseElement();
                }
                tip.CloseElement();
            }
            else
            {
                OpenScopedElement(tip, 297, "span");
                tip.AddContent(299, Localizer["NoNotesFound"]);
                tip.CloseElement();
            }
            return;
        }

        // HashSet.Add returns false when a fetch for this id is already running, so only the first
        // render of a miss starts LoadTooltipNotes.
        if (_tooltipNotesLoading.Add(noteSliId))
        {
            _ = LoadTooltipNotes(noteSliId);
        }
        OpenScopedElement(tip, 300, "div", "notes-tooltip-loading");
        RenderLoader(tip, 303, "sm");
        OpenScopedElement(tip, 308, "span");
        tip.AddContent(310, Localizer["LoadingNotes"]);
        tip.CloseElement();
        tip.CloseElement();
    };

    /// <summary>
    /// Uses the same date range as the grid data, falling back to the last 30 days up to now when
    /// the selected interval is not in the list. The loading flag is removed in finally whether the
    /// call succeeds or fails, and the re-render afterwards swaps the spinner for the result.
    /// </summary>
    private async Task LoadTooltipNotes(int sliId)
    {
        var interval = State.ReportIntervals.FirstOrDefault(i => i.Type == _selectedInterval);
        try
        {
            _tooltipNotesCache[sliId] = await Api.GetStudentNotesForTooltipAsync(sliId, interval?.FromDate ?? DateTime.Now.AddDays(-30), interval?.ToDate ?? DateTime.Now);
        }
        catch (Exception ex)
        {
            _tooltipNotesCache[sliId] = [];
            Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
        }
        finally
        {
            _tooltipNotesLoading.Remove(sliId);
        }
        StateHasChanged();
    }

    /// <summary>
    /// Shows the row's be-aware note; renders nothing when the id does not parse, the row is not in
    /// the filtered list, or the note is blank.
    /// </summary>
    private RenderFragment RenderBeAwareTooltip(TooltipTemplateContext tooltipContext) => tip =>
    {
        if (!TryGetTooltipSliId(tooltipContext, out var beAwareSliId))
        {
            return;
        }

        var student = _filteredStudents.FirstOrDefault(s => s.SLI_ID == beAwareSliId);
        if (student != null && !string.IsNullOrWhiteSpace(student.BeAwareNote))
        {
            OpenScopedElement(tip, 316, "div", "beaware-tooltip-content");
            OpenScopedElement(tip, 319, "strong");
            tip.AddMarkupContent(321, $"<i class=\"bi bi-exclamation-triangle-fill text-danger\" {CssScope}></i> ");
            tip.AddContent(322, Localizer["BeAwareNote"]);
            tip.CloseElement();
            tip.AddMarkupContent(323, $"<hr {CssScope}>");
            OpenScopedElement(tip, 324, "p");
            tip.AddContent(326, student.BeAwareNote);
            tip.CloseElement();
            tip.CloseElement();
        }
    };

    /// <summary>
    /// The single-student popup exists only after ShowSmsPopup has set both the row and the Student
    /// built from it. The bulk dialog is always in the tree and is shown or hidden through
    /// _bulkMessageVisible. Its SMS, email and CSV defaults come from BulkSendMessage.
    /// </summary>
    private void RenderDialogs(RenderTreeBuilder builder)
    {
        if (_currentFollowupItem != null && _student != null)
        {
            builder.OpenComponent<SmsPopup>(332);
            builder.AddComponentParameter(333, "IsVisible", _smsPopupVisible);
            builder.AddComponentParameter(334, "Student", _student);
            builder.AddComponentParameter(343, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => _smsPopupVisible = value));
            builder.CloseComponent();
        }

        builder.OpenComponent<BulkMessageDialog>(335);
        builder.AddComponentParameter(336, "SendSms", _sendSms);
        builder.AddComponentParameter(337, "SendEmail", _sendEmail);
        builder.AddComponentParameter(338, "ExportCsv", _exportCsv);
        builder.AddComponentParameter(339, "SelectedStudentIds", _selectedStudentSliIds);
        builder.AddComponentParameter(340, "OnMessageSent", EventCallback.Factory.Create<BulkMessageRequest>(this, HandleBulkMessageSent));
        builder.AddComponentParameter(341, "IsVisible", _bulkMessageVisible);
        builder.AddComponentParameter(342, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => _bulkMessageVisible = value));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence through sequence + 2: the label element, its scope attribute, and the text.
    /// </summary>
    private static void RenderLabel(RenderTreeBuilder builder, int sequence, string text)
    {
        OpenScopedElement(builder, sequence, "label");
        builder.AddContent(sequence + 2, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence through sequence + 3.
    /// </summary>
    private static void RenderLoader(RenderTreeBuilder builder, int sequence, string size)
    {
        builder.OpenComponent<TelerikLoader>(sequence);
        builder.AddComponentParameter(sequence + 1, "Size", size);
        builder.AddComponentParameter(sequence + 2, "Type", LoaderType.ConvergingSpinner);
        builder.AddComponentParameter(sequence + 3, "ThemeColor", "primary");
        builder.CloseComponent();
    }

    /// <summary>
    /// Every element gets the page's scoped CSS attribute so the page's scoped styles apply to
    /// hand-built markup. With a class it uses sequence through sequence + 2; without a class,
    /// sequence through sequence + 1.
    /// </summary>
    private static void OpenScopedElement(RenderTreeBuilder builder, int sequence, string elementName, string? cssClass = null)
    {
        builder.OpenElement(sequence, elementName);
        if (cssClass != null)
        {
            builder.AddAttribute(sequence + 1, "class", cssClass);
            builder.AddAttribute(sequence + 2, CssScope);
        }
        else
        {
            builder.AddAttribute(sequence + 1, CssScope);
        }
    }

    /// <summary>
    /// Subscribes first and then runs the handler once, so the first load does not wait for a state
    /// change event.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        this.State.OnChange += HandleStateChange;
        this.HandleStateChange();
    }


    /// <summary>
    /// Unsubscribes so the shared state manager stops calling into a page that has been removed.
    /// </summary>
    public void Dispose()
    {
        this.State.OnChange -= HandleStateChange;
    }

    /// <summary>
    /// Runs on first init and on every state manager change. Users below Teacher are sent to the
    /// root URL; everyone else gets a full reload without waiting for it to finish.
    /// </summary>
    private async void HandleStateChange()
    {
        if (this.UserAccess.UserAccessLevel < ELDANOR.Common.Absence.AccessLevel.Teacher)
        {
            this.Navigation.NavigateTo("");
            return;
        }

        _ = LoadData();
    }

    /// <summary>
    /// The grid exists only after loading finishes with at least one student, so the restore waits
    /// for a render where _gridRef is set. The flag is set before the await so a render during the
    /// restore does not start a second one.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Restore grid sorts only after grid is available and data is rendered
        if (!_gridStateRestored && _gridRef != null && !_isLoading)
        {
            _gridStateRestored = true;
            await RestoreGridSortStateAsync();
        }
    }

    /// <summary>
    /// The order matters: saved filters must be loaded before the follow-up query, because
    /// BuildSearchObject reads the restored activity types. The two search lists load in parallel,
    /// and the main data load is started without waiting; it re-renders itself when done.
    /// </summary>
    private async Task LoadData()
    {
        LoadReportIntervals();
        await LoadFilterSettingsAsync();

        await Task.WhenAll(
                LoadActivitiesForSearch(),
                LoadActivityTypesForSearch());
        _ = LoadFollowUpData();
        StateHasChanged();
    }

    /// <summary>
    /// The global interval is adopted only when State.ReportIntervals holds an entry of the same
    /// type; otherwise the current selection stays.
    /// </summary>
    private void LoadReportIntervals()
    {
        // Use global selected interval
        var currentGlobalInterval = State.GetSelectedInterval("global");
        if (currentGlobalInterval != null)
        {
            var matchingInterval = State.ReportIntervals.FirstOrDefault(i => i.Type == currentGlobalInterval.Type);
            if (matchingInterval != null)
            {
                _selectedInterval = currentGlobalInterval.Type;
            }
        }
    }

    /// <summary>
    /// On failure the list becomes empty and an error is shown, so the activity box still renders.
    /// </summary>
    private async Task LoadActivitiesForSearch()
    {
        try
        {
            _availableActivities = await Api.GetSearchableActivitiesAsync();
        }
        catch (Exception ex)
        {
            _availableActivities = [];
            Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
        }
    }

    /// <summary>
    /// Same fallback as the activity list: empty list plus error notification.
    /// </summary>
    private async Task LoadActivityTypesForSearch()
    {
        try
        {
            _availableActivityTypes = await Api.GetActivitiesAndActivityTypesAsync();
        }
        catch (Exception ex)
        {
            _availableActivityTypes = [];
            Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
        }
    }

    /// <summary>
    /// Data is fetched only when an activity or at least one activity type is chosen; otherwise the
    /// list is emptied and the grid shows its empty state. The date range falls back to the last 30
    /// days up to now when the selected interval is not found. finally always clears the loading
    /// flag and re-renders, also on the early return and on errors.
    /// </summary>
    private async Task LoadFollowUpData()
    {
        _isLoading = true;
        try
        {
            // Only load data if activity types or activity is selected
            if (string.IsNullOrWhiteSpace(_selectedActivity) && _selectedActivityTypes.Count == 0)
            {
                _allFollowupData = [];
                ApplyFilter();
                return;
            }

            var interval = State.ReportIntervals.FirstOrDefault(i => i.Type == _selectedInterval);
            var fromDate = interval?.FromDate ?? DateTime.Now.AddDays(-30);
            var toDate = interval?.ToDate ?? DateTime.Now;

            // Build search object from filters
            var search = BuildSearchObject();

            _allFollowupData = await Api.GetAbsenceFollowUpAsync(fromDate, toDate, search);

            // Process full name - API may return separate GivenName and SurName fields
            foreach (var item in _allFollowupData)
            {
                // Names are built only for rows without FullName. For example, GivenName "A" and
                // SurName "B (42)" give StudentNumber 42 and FullName "A B". A SurName such as
                // "(42)", where the parenthesis is at index 0, fails the > 0 test and is joined as
                // is, giving "A (42)".
                if (string.IsNullOrWhiteSpace(item.FullName))
                {
                    // If API returns SurName as "Name (StudentNumber)", parse it
                    var surName = item.SurName ?? "";
                    if (surName.EndsWith(")") && surName.LastIndexOf("(") > 0)
                    {
                        var startIdx = surName.LastIndexOf("(");
                        var studentNum = surName.Substring(startIdx + 1).TrimEnd(')').Trim();
                        // A non-numeric value in the parentheses leaves StudentNumber unchanged,
                        // but the parenthesised part is still removed from the name.
                        if (int.TryParse(studentNum, out var num))
                        {
                            item.StudentNumber = num;
                        }
                        // Create FullName from GivenName + SurName (without the student number)
                        item.FullName = $"{item.GivenName} {surName.Substring(0, startIdx).Trim()}".Trim();
                    }
                    else
                    {
                        // Just combine GivenName and SurName
                        item.FullName = $"{item.GivenName} {surName}".Trim();
                    }
                }
            }

            ApplyFilter();
        }
        catch (UnauthorizedAccessException ex)
        {
            Notify.ShowErrorNotification(Localizer["UnauthorizedAccess"]);
            Navigation.NavigateTo("");
        }
        catch (Exception ex)
        {
            Notify.ShowErrorNotification(Localizer["ErrorLoadingOverview"], ex);
        }
        finally
        {
            _isLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// The activity becomes "" when none is chosen. Each selected type becomes one search item, so
    /// an empty selection gives an empty list.
    /// </summary>
    private ActivityTypeSearch BuildSearchObject()
    {
        var search = new ActivityTypeSearch
        {
            Activity = _selectedActivity ?? "",
            ActivityTypes = []
        };

        foreach (var activityType in _selectedActivityTypes)
        {
            search.ActivityTypes.Add(new ActivityTypeSearchItem { value = activityType });
        }

        return search;
    }

    /// <summary>
    /// Each threshold applies only when above 0, and comparisons are inclusive. For example, with a
    /// minimum of 20 percent, rows at 40, 25 and 15 become 40 then 25. It also recomputes whether
    /// the internship column is needed, re-renders, and saves the filters to local storage without
    /// waiting.
    /// </summary>
    private void ApplyFilter()
    {
        IEnumerable<FollowupData> filtered = _allFollowupData;

        if (_minAbsenceThreshold > 0)
        {
            filtered = filtered.Where(s => s.AbsencePercent >= _minAbsenceThreshold);
        }
        if (_minContinuousDays > 0)
        {
            filtered = filtered.Where(s => s.ContinoiusAbsenceDays >= _minContinuousDays);
        }

        _filteredStudents = filtered
            .OrderByDescending(s => s.AbsencePercent)
            .ToList();

        _hasInternshipCategoryCode = _filteredStudents.Any(d => !string.IsNullOrWhiteSpace(d.InternshipCategoryCode));

        StateHasChanged();

        // Save filter settings to localStorage
        _ = SaveFilterSettingsAsync();
    }

    /// <summary>
    /// Hides both message popups so that opening one never leaves the other visible.
    /// </summary>
    private void DisplayFalse()
    {
        _smsPopupVisible = false;
        _bulkMessageVisible = false;
    }

    /// <summary>
    /// Cached notes belong to the previous date range, so the cache and in-flight markers are
    /// cleared before the reload.
    /// </summary>
    private async Task OnIntervalChanged(object? value)
    {
        // Clear tooltip notes cache when interval changes
        _tooltipNotesCache.Clear();
        _tooltipNotesLoading.Clear();

        await LoadFollowUpData();
    }

    private async Task OnActivityTypesChanged(object? value)
    {
        await LoadFollowUpData();
    }

    /// <summary>
    /// The combo box gives the selected login, or null when cleared; it is stored before reloading
    /// so BuildSearchObject sees it.
    /// </summary>
    private async Task OnSelectedActivityChanged(object? value)
    {
        _selectedActivity = value?.ToString();
        await LoadFollowUpData();
    }

    /// <summary>
    /// The two numeric handlers only re-filter the loaded rows; no API call is made.
    /// </summary>
    private void OnContinuousDaysChanged(int value)
    {
        _minContinuousDays = value;
        ApplyFilter();
    }

    private void OnMinPercentChanged(int value)
    {
        _minAbsenceThreshold = value;
        ApplyFilter();
    }

    private void HandleStudentClick(GridRowClickEventArgs args)
    {
        // Single click - no action, just selection
    }

    /// <summary>
    /// Goes to the student page by login; a null login gives "student/".
    /// </summary>
    private void ViewStudent(FollowupData item)
    {
        Navigation.SafeNavigateTo($"student/{item.StudieNR}");
    }

    private FollowupData? _currentFollowupItem;
    private bool _smsPopupVisible;
    private bool _bulkMessageVisible;
    private bool _sendSms;
    private bool _sendEmail;
    private bool _exportCsv;

    /// <summary>
    /// Built in ShowSmsPopup from the clicked row and passed to SmsPopup.
    /// </summary>
    private Student? _student;
    /// <summary>
    /// Recomputed in ApplyFilter; controls whether RenderColumns adds the internship column.
    /// </summary>
    private bool _hasInternshipCategoryCode;

    /// <summary>
    /// Hides any open dialog, builds the popup's Student from the row, and shows the popup. Missing
    /// login or name become "".
    /// </summary>
    private void ShowSmsPopup(FollowupData item)
    {
        DisplayFalse();
        _student = new Student
        {
            CurrentStudentLogin = item.StudieNR ?? "",
            DisplayName = item.FullName ?? "",
            CurrentSLI_ID = item.SLI_ID
        };
        _currentFollowupItem = item;
        _smsPopupVisible = true;
    }

    /// <summary>
    /// Selection is checked by positive row ids, the same list the dialog receives. Each opening
    /// resets the dialog to SMS only, with email and CSV off.
    /// </summary>
    private void BulkSendMessage()
    {
        DisplayFalse();
        if (!_selectedStudentSliIds.Any())
        {
            Notify.ShowWarningNotification(Localizer["NoStudentsSelected"]);
            return;
        }

        _sendSms = true;
        _sendEmail = false;
        _exportCsv = false;
        _bulkMessageVisible = true;
    }

    /// <summary>
    /// Messages are sent only when SMS or email is chosen; a CSV-only request skips sending and the
    /// reload. After sending, the data is reloaded, then the loaded rows for the sent ids get the
    /// current time and the current user name; ids not in the reloaded list are skipped. The
    /// success notice uses the request's id count, and any failure in sending, reloading or
    /// exporting shows one error notification instead.
    /// </summary>
    private async Task HandleBulkMessageSent(BulkMessageRequest request)
    {
        try
        {
            if (request.SendSms || request.SendEmail)
            {
                await Api.SendBulkSMSAsync(
                    SLI_IDs: request.StudentIds,
                    message: request.MessageText,
                    confidential: request.Confidential,
                    allowReply: request.AllowReply,
                    isSms: request.SendSms,
                    isEmail: request.SendEmail,
                    emailSubject: request.EmailSubject ?? "");

                // Reload data to get updated LastMsgSent & LastMsgSentBy from server
                await LoadFollowUpData();

                // Mark the messaged students as just contacted by the current user
                foreach (var id in request.StudentIds)
                {
                    var messagedStudent = _allFollowupData.FirstOrDefault(x => x.SLI_ID == id);
                    if (messagedStudent == null)
                    {
                        continue;
                    }
                    messagedStudent.LastMsgSent = DateTime.Now;
                    messagedStudent.LastMsgSentBy = ((UserVariablesCore)UserAccess.UserVariablesObject).UserName;
                }
            }

            if (request.ExportCsv)
            {
                await ExportSelectedStudentsToCsv(request);
            }

            Notify.ShowSuccessNotification(Localizer["BulkMessageSentSuccess", [request.StudentIds.Count.ToString()]]);
        }
        catch (Exception ex)
        {
            Notify.ShowErrorNotification(Localizer["ErrorSendingMessage"], ex);
        }
    }

    /// <summary>
    /// Wraps a field in quotes when it contains the separator ';', a quote, or a newline, and
    /// doubles inner quotes. For example, a;b becomes "a;b", and say "hi" becomes "say ""hi""".
    /// Null or whitespace-only fields become empty.
    /// </summary>
    private static string EscapeCsvField(string? field)
    {
        if (string.IsNullOrWhiteSpace(field)) return "";
        if (field.Contains(';') || field.Contains('"') || field.Contains('\n'))
        {
            return $"\"{field.Replace("\"", "\"\"")}\"";
        }
        return field;
    }

    /// <summary>
    /// Exports only loaded rows whose ids are in the request; if none match, no file is made. The
    /// header names are quoted and fields are joined with ';'. The UTF-8 byte order mark is
    /// prepended so readers can detect the encoding, and the bytes go to the page's downloadCsv
    /// script as base64, with a local-time yyyyMMdd_HHmmss stamp in the file name.
    /// </summary>
    private async Task ExportSelectedStudentsToCsv(BulkMessageRequest request)
    {
        var selectedStudents = _allFollowupData
            .Where(s => request.StudentIds.Contains(s.SLI_ID))
            .ToList();

        if (!selectedStudents.Any()) return;

        var csvLines = new System.Text.StringBuilder();
        csvLines.AppendLine("\"SLI_ID\";\"Username\";\"StudentNumber\";\"SSN\";\"FullName\"");

        foreach (var student in selectedStudents)
        {
            var fields = new List<string>
            {
                student.SLI_ID.ToString(),
                student.StudieNR ?? "",
                student.StudentNumber.ToString(),
                student.CPR.ToString(),
                student.FullName ?? ""
            };
            csvLines.AppendLine(string.Join(";", fields.Select(EscapeCsvField)));
        }

        var bytes = System.Text.Encoding.UTF8.GetPreamble()
            .Concat(System.Text.Encoding.UTF8.GetBytes(csvLines.ToString()))
            .ToArray();
        var base64 = Convert.ToBase64String(bytes);
        var fileName = $"FollowUp_Messages_{DateTime.Now:yyyyMMdd_HHmmss}.csv";

        await JSRuntime.InvokeVoidAsync("downloadCsv", base64, fileName);
    }

    /// <summary>
    /// Missing keys give defaults: 0 for both thresholds, no activity types, and page size 0. If
    /// local storage throws, the values already read stay set and the rest keep their current
    /// values.
    /// </summary>
    private async Task LoadFilterSettingsAsync()
    {
        try
        {
            // Always apply saved values (or defaults if not saved)
            var savedMinPercent = await LocalStorage.GetItemAsync<int?>(StorageKeyMinPercent);
            _minAbsenceThreshold = savedMinPercent ?? 0;
            var savedMinDays = await LocalStorage.GetItemAsync<int?>(StorageKeyMinDays);
            _minContinuousDays = savedMinDays ?? 0;
            var savedActivityTypes = await LocalStorage.GetItemAsync<List<string>>(StorageKeyActivityTypes);
            _selectedActivityTypes = savedActivityTypes ?? [];


            var savedPageSize = await LocalStorage.GetItemAsync<int?>(StorageKeyPageSize);


            _pageSize = savedPageSize ?? 0;
        }
        catch
        {
            // Ignore localStorage errors
        }
        StateHasChanged();
    }

    /// <summary>
    /// Called without waiting from ApplyFilter after every filter change. The three writes run in
    /// parallel, and failures are swallowed so filtering never breaks on storage errors.
    /// </summary>
    private async Task SaveFilterSettingsAsync()
    {
        try
        {
            await Task.WhenAll(
                LocalStorage.SetItemAsync(StorageKeyMinPercent, _minAbsenceThreshold).AsTask(),
                LocalStorage.SetItemAsync(StorageKeyMinDays, _minContinuousDays).AsTask(),
                LocalStorage.SetItemAsync(StorageKeyActivityTypes, _selectedActivityTypes).AsTask()
            );
        }
        catch
        {
            // Ignore localStorage errors
        }
    }

    /// <summary>
    /// Replaces every sort on the grid with the single saved one. Any stored direction other than
    /// "Descending", including none, sorts ascending. Nothing happens without a saved field.
    /// </summary>
    private async Task RestoreGridSortStateAsync()
    {
        try
        {
            var savedSortField = await LocalStorage.GetItemAsync<string?>(StorageKeySortField);
            var savedSortDirection = await LocalStorage.GetItemAsync<string?>(StorageKeySortDirection);

            if (!string.IsNullOrWhiteSpace(savedSortField) && _gridRef != null)
            {
                // Get current state and add sort descriptor
                var state = _gridRef.GetState();
                state.SortDescriptors.Clear();
                state.SortDescriptors.Add(new SortDescriptor
                {
                    Member = savedSortField,
                    SortDirection = savedSortDirection == "Descending"
                        ? ListSortDirection.Descending
                        : ListSortDirection.Ascending
                });
                await _gridRef.SetStateAsync(state);
            }
        }
        catch
        {
            // Ignore localStorage errors
        }
    }

    /// <summary>
    /// Saves only the first sort descriptor; when the grid has no sort, both keys are removed so
    /// the next visit starts unsorted by the grid.
    /// </summary>
    private async Task OnGridStateChanged(GridStateEventArgs<FollowupData> args)
    {
        try
        {
            // Persist sort state to localStorage
            var sortDescriptor = args.GridState.SortDescriptors?.FirstOrDefault();
            if (sortDescriptor != null)
            {
                await Task.WhenAll(
                    LocalStorage.SetItemAsync(StorageKeySortField, sortDescriptor.Member).AsTask(),
                    LocalStorage.SetItemAsync(StorageKeySortDirection, sortDescriptor.SortDirection.ToString()).AsTask());
            }
            else
            {
                await Task.WhenAll(
                    LocalStorage.RemoveItemAsync(StorageKeySortField).AsTask(),
                    LocalStorage.RemoveItemAsync(StorageKeySortDirection).AsTask());
            }
        }
        catch
        {
            // Ignore localStorage errors
        }
    }
}
