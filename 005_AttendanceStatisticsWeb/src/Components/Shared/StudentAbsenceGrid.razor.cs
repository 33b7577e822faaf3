/*
 * Renders a sortable, filterable Telerik grid of per-student absence rows, along with an optional
 * footer that counts the rows. The parent supplies the rows through Items and uses the boolean
 * parameters to choose the columns and grid behaviour. Some columns also depend on site settings
 * and labels read from StateManager. When a student has notes, the name cell shows a note icon
 * with a hover tooltip. Every tooltip receives the same notes cache and loading set, and these are
 * emptied each time the parameters are set. Clicking a row, or the name link, goes to that
 * student's page.
 */
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Components.Shared
{
    public class StudentAbsenceGrid : ComponentBase
    {
        [Inject]
        private NotificationManager Notify { get; set; } = null!;
        [Inject]
        private AbsenceApiService Api { get; set; } = null!;
        [Inject]
        private StateManager State { get; set; } = null!;
        [Inject]
        private TranslationService Localizer { get; set; } = null!;
        [Inject]
        private NavigationManager Navigation { get; set; } = null!;

        /// <summary>
        /// Passed to the grid unchanged as its Data; the footer count falls back to 0 when this is
        /// null.
        /// </summary>
        [Parameter]
        public IReadOnlyCollection<AbsenceData>? Items { get; set; }

        /// <summary>
        /// CSS class for the outer div that wraps the grid and the footer.
        /// </summary>
        [Parameter]
        public string ContainerClass { get; set; } = "";
        [Parameter]
        public bool ShowCalculationColumns { get; set; } = true;
        [Parameter]
        public bool ShowPresentColumn { get; set; }
        [Parameter]
        public bool ShowTrend { get; set; } = true;
        [Parameter]
        public bool ShowReason { get; set; } = true;
        /// <summary>
        /// Has an effect only while ShowActive is also true; it adds the orange warning for
        /// students who are active but not ActiveOnActivity.
        /// </summary>
        [Parameter]
        public bool ShowActiveOnActivity { get; set; } = true;
        [Parameter]
        public bool ShowActive { get; set; } = true;

        // Grid configuration parameters
        [Parameter]
        public bool Resizable { get; set; }
        [Parameter]
        public bool Pageable { get; set; } = true;
        [Parameter]
        public bool ShowTotalFooter { get; set; }
        /// <summary>
        /// Rows per page; takes effect only while Pageable is true.
        /// </summary>
        [Parameter]
        public int PageSize { get; set; } = 20;
        [Parameter]
        public bool Groupable { get; set; }
        [Parameter]
        public string? Height { get; set; }
        [Parameter]
        public GridScrollMode ScrollMode { get; set; }
        [Parameter]
        public decimal RowHeight { get; set; }
        [Parameter]
        public bool LinkName { get; set; } = true;
        /// <summary>
        /// Localization key, not display text; it is looked up through Localizer to give the name
        /// column's title.
        /// </summary>
        [Parameter]
        public string NameColumnTitleKey { get; set; } = "Name";

        private bool _showDetailedColumns { get; set; } = true;

        /// <summary>
        /// Notes are keyed by an int id and shared by reference with every StudentsToolTip, so all
        /// rows in the grid use one cache; the loading set is shared the same way.
        /// </summary>
        private Dictionary<int, List<NewNote>> _tooltipNotesCache = new();
        private HashSet<int> _tooltipNotesLoading = new();

        /// <summary>
        /// Builds the markup by hand with RenderTreeBuilder. Each sequence number is a fixed
        /// literal tied to its call site, which lets the diffing algorithm match output between
        /// renders, so new calls need fresh literals rather than computed ones. Columns behind an
        /// if are left out of the grid entirely, while columns whose Visible is bound to
        /// ShowCalculationColumns are always added and only hidden.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", ContainerClass);

            builder.OpenComponent<TelerikGrid<AbsenceData>>(2);
            builder.AddComponentParameter(3, "Data", Items);
            builder.AddComponentParameter(4, "Pageable", Pageable);
            builder.AddComponentParameter(5, "PageSize", PageSize);
            builder.AddComponentParameter(6, "Sortable", true);
            builder.AddComponentParameter(7, "Resizable", Resizable);
            builder.AddComponentParameter(8, "Groupable", Groupable);
            builder.AddComponentParameter(9, "ScrollMode", ScrollMode);
            builder.AddComponentParameter(10, "RowHeight", RowHeight);
            // Sorting is switched on for the whole grid, and filtering uses per-column filter
            // menus; the Trend column opts out of both.
            builder.AddComponentParameter(11, "FilterMode", GridFilterMode.FilterMenu);
            builder.AddComponentParameter(12, "OnRowClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, HandleRowClick));
            builder.AddComponentParameter(13, "Height", Height);
            // The Field strings given below are property names of AbsenceData that the grid sorts
            // and filters on, so they must keep the exact casing of those properties, for example
            // "name" and "TotalMinutes".
            builder.AddAttribute(14, "GridColumns", (RenderFragment)(columns =>
            {
                // Student name
                columns.OpenComponent<GridColumn>(15);
                columns.AddComponentParameter(16, "Field", "name");
                columns.AddComponentParameter(17, "Title", Localizer[NameColumnTitleKey]);
                columns.AddComponentParameter(18, "Width", "250px");
                columns.AddAttribute(19, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var student = context as AbsenceData;
                    // An inactive student gets a red triangle, and the orange check is skipped for
                    // them. An active student who is not ActiveOnActivity gets an orange one. The
                    // student is dereferenced without a null check here.
                    if (ShowActive)
                    {
                        if (!student!.IsActive)
                        {
                            cell.AddMarkupContent(20, "<i class=\"bi-exclamation-triangle-fill\" style=\"color:red;\">&nbsp;</i>");
                        }
                        else if (ShowActiveOnActivity && !student.ActiveOnActivity)
                        {
                            cell.AddMarkupContent(21, "<i class=\"bi-exclamation-triangle-fill\" style=\"color:orange;\">&nbsp;</i>");
                        }
                    }

                    if (LinkName)
                    {
                        // The link is hidden when printing, and a plain span with the same name
                        // appears only in print, so the printed page shows the name without link
                        // styling.
                        cell.OpenElement(22, "a");
                        cell.AddAttribute(23, "href", "student/" + student?.login);
                        cell.AddAttribute(24, "class", "student-link HiddenInPrint");
                        cell.AddContent(25, student?.name);
                        cell.CloseElement();
                        cell.AddMarkupContent(26, " ");
                        cell.OpenElement(27, "span");
                        cell.AddAttribute(28, "class", "VisibleInPrintOnly");
                        cell.AddContent(29, student?.name);
                        cell.CloseElement();
                    }
                    else
                    {
                        cell.OpenElement(30, "strong");
                        cell.AddAttribute(31, "class", "student-name");
                        cell.AddContent(32, student?.name);
                        cell.CloseElement();
                    }

                    // A null student or a false hasNotes skips both the icon and the tooltip.
                    if (student?.hasNotes ?? false)
                    {
                        cell.AddMarkupContent(33, "<span>&nbsp;</span>");
                        cell.OpenElement(34, "i");
                        cell.AddAttribute(35, "class", "bi bi-sticky-fill text-warning note-icon");
                        // The element id is built from SLI_ID so that the tooltip selector below
                        // targets only this row's icon; for SLI_ID 42 both become target-42 and
                        // #target-42.
                        cell.AddAttribute(36, "id", $"target-{student.SLI_ID}");
                        cell.CloseElement();

                        cell.OpenComponent<TelerikTooltip>(37);
                        cell.AddComponentParameter(38, "TargetSelector", $"#target-{student.SLI_ID}");
                        cell.AddComponentParameter(39, "Position", TooltipPosition.Right);
                        cell.AddComponentParameter(40, "Width", "320px");
                        cell.AddAttribute(41, "Template", (RenderFragment<TooltipTemplateContext>)(tooltipContext => tooltip =>
                        {
                            tooltip.OpenComponent<StudentsToolTip>(42);
                            tooltip.AddComponentParameter(43, "Student", student);
                            // The field instances are passed rather than copies, so any notes the
                            // tooltip stores there stay available to the other rows until
                            // OnParametersSetAsync clears them.
                            tooltip.AddComponentParameter(44, "_tooltipNotesCache", _tooltipNotesCache);
                            tooltip.AddComponentParameter(45, "_tooltipNotesLoading", _tooltipNotesLoading);
                            tooltip.CloseComponent();
                        }));
                        cell.CloseComponent();
                    }
                }));
                columns.CloseComponent();

                // Total absence
                columns.OpenComponent<GridColumn>(47);
                columns.AddComponentParameter(48, "Field", "TotalMinutes");
                // Both the title and the cell text come from StateManager, so the unit label and
                // the formatting of minutes stay consistent with each other.
                columns.AddComponentParameter(49, "Title", Localizer[State.GetAbsenceUnitLabel()]);
                columns.AddComponentParameter(50, "Width", "110px");
                columns.AddComponentParameter(51, "Visible", ShowCalculationColumns);
                columns.AddComponentParameter(52, "TextAlign", (ColumnTextAlign?)ColumnTextAlign.Right);
                columns.AddAttribute(53, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var item = (AbsenceData)context;
                    // A missing value is formatted as 0 rather than left blank.
                    cell.AddContent(54, State.FormatAbsenceValue(item?.TotalMinutes ?? 0));
                }));
                columns.CloseComponent();

                // Unlike the site-setting columns below, this one is controlled by the parent, yet
                // its visibility still follows ShowCalculationColumns.
                if (ShowPresentColumn)
                {
                    columns.OpenComponent<GridColumn>(55);
                    columns.AddComponentParameter(56, "Field", "Present");
                    columns.AddComponentParameter(57, "Visible", ShowCalculationColumns);
                    // Titles for these columns come from site language settings rather than
                    // Localizer, and a missing label gives an empty header.
                    columns.AddComponentParameter(58, "Title", State.SiteSettings.languageSettings.PresentLabel ?? "");
                    columns.AddAttribute(59, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        var item = (AbsenceData)context;
                        cell.AddContent(60, State.FormatAbsenceValue(item?.Present ?? 0));
                    }));
                    columns.CloseComponent();
                }

                // Each of the Late, Legal and Illegal columns is added only when its site setting
                // is on, and it is then shown or hidden by ShowCalculationColumns.
                if (State.SiteSettings.webSiteSettings.Absence_ShowLate)
                {
                    columns.OpenComponent<GridColumn>(61);
                    columns.AddComponentParameter(62, "Field", "Late");
                    columns.AddComponentParameter(63, "Visible", ShowCalculationColumns);
                    columns.AddComponentParameter(64, "Title", State.SiteSettings.languageSettings.LateLabel ?? "");
                    columns.AddAttribute(65, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        var item = (AbsenceData)context;
                        cell.AddContent(66, State.FormatAbsenceValue(item?.Late ?? 0));
                    }));
                    columns.CloseComponent();
                }

                if (State.SiteSettings.webSiteSettings.Absence_ShowLegal)
                {
                    columns.OpenComponent<GridColumn>(67);
                    columns.AddComponentParameter(68, "Field", "Legal");
                    columns.AddComponentParameter(69, "Visible", ShowCalculationColumns);
                    columns.AddComponentParameter(70, "Title", State.SiteSettings.languageSettings.LegalLabel ?? "");
                    columns.AddAttribute(71, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        var item = (AbsenceData)context;
                        cell.AddContent(72, State.FormatAbsenceValue(item?.Legal ?? 0));
                    }));
                    columns.CloseComponent();
                }

                if (State.SiteSettings.webSiteSettings.Absence_ShowIllegal)
                {
                    columns.OpenComponent<GridColumn>(73);
                    columns.AddComponentParameter(74, "Field", "Illegal");
                    columns.AddComponentParameter(75, "Visible", ShowCalculationColumns);
                    columns.AddComponentParameter(76, "Title", State.SiteSettings.languageSettings.IllegalLabel ?? "");
                    columns.AddAttribute(77, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        var item = (AbsenceData)context;
                        cell.AddContent(78, State.FormatAbsenceValue(item?.Illegal ?? 0));
                    }));
                    columns.CloseComponent();
                }

                // No Template is given, so the grid shows the raw reason field as it is.
                if (ShowReason)
                {
                    columns.OpenComponent<GridColumn>(79);
                    columns.AddComponentParameter(80, "Field", "reason");
                    columns.AddComponentParameter(81, "Title", Localizer["Reason"]);
                    columns.AddComponentParameter(82, "Width", "110px");
                    columns.AddComponentParameter(83, "TextAlign", (ColumnTextAlign?)ColumnTextAlign.Right);
                    columns.CloseComponent();
                }

                // Absence percentage
                columns.OpenComponent<GridColumn>(84);
                columns.AddComponentParameter(85, "Field", "AbsencePercent");
                columns.AddComponentParameter(86, "Title", Localizer["AbsencePercent"]);
                columns.AddComponentParameter(87, "Width", "140px");
                columns.AddComponentParameter(88, "TextAlign", (ColumnTextAlign?)ColumnTextAlign.Right);
                columns.AddAttribute(89, "Template", (RenderFragment<object>)(context => cell =>
                {
                    // A null row gives 0%. The format "0.##" drops trailing zeros and keeps at
                    // most two decimals: 7 shows as "7%", 12.5 as "12.5%" and 3.456 as "3.46%".
                    decimal percent = (context as AbsenceData)?.AbsencePercent ?? 0m;
                    cell.OpenElement(90, "span");
                    // The badge CSS class is chosen from the percentage by AbsenceClassification,
                    // so colour thresholds are defined there and not in this grid.
                    cell.AddAttribute(91, "class", AbsenceClassification.GetBadgeClass(percent));
                    cell.AddContent(92, percent.ToString("0.##"));
                    cell.AddMarkupContent(93, "%");
                    cell.CloseElement();
                }));
                columns.CloseComponent();

                if (ShowTrend)
                {
                    columns.OpenComponent<GridColumn>(94);
                    columns.AddComponentParameter(95, "Field", "Trend");
                    columns.AddComponentParameter(96, "Title", Localizer["Trend"]);
                    columns.AddComponentParameter(97, "Width", "100px");
                    columns.AddComponentParameter(98, "Sortable", false);
                    columns.AddComponentParameter(99, "Filterable", false);
                    columns.AddAttribute(100, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        var item = context as AbsenceData;
                        cell.OpenComponent<TrendIndicator>(101);
                        // The arrow direction is computed from both the current AbsencePercent and
                        // the row's Trend value by TrendIndicator.CalculateTrend.
                        cell.AddComponentParameter(102, "TrendDirection", TrendIndicator.CalculateTrend(item!.AbsencePercent, item.Trend));
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();
                }
            }));
            builder.CloseComponent();

            // Counts every item in Items, not just the current page or a filtered subset; a null
            // Items shows 0.
            if (ShowTotalFooter)
            {
                builder.OpenElement(103, "div");
                builder.AddAttribute(104, "class", "panel-footer");
                builder.OpenElement(105, "small");
                builder.AddAttribute(106, "class", "text-muted");
                builder.AddContent(107, Localizer["TotalStudentsShown"]);
                builder.AddContent(108, ": ");
                builder.AddContent(109, Items?.Count ?? 0);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Runs whenever the parent supplies parameters, including when it re-renders with new
        /// Items. Cached notes are dropped then, so tooltips load them again instead of showing
        /// notes for rows that may have changed. Clearing the collections in place keeps the
        /// instances already handed to tooltips.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            _tooltipNotesCache.Clear();
            _tooltipNotesLoading.Clear();
        }


        /// <summary>
        /// Navigates only when the clicked row is an AbsenceData with a login that is not blank; it
        /// uses the same student/{login} route as the name link.
        /// </summary>
        private void HandleRowClick(GridRowClickEventArgs args)
        {
            if (args.Item is AbsenceData student && !string.IsNullOrWhiteSpace(student.login))
            {
                Navigation.SafeNavigateTo($"student/{student.login}");
            }
        }
    }
}
