/*
 * Renders a Blazor page for one activity, chosen by the ActivityId route segment. The page shows a
 * header, absence charts, student and course grids, and report panels. An optional Graph segment
 * narrows the page to a single panel, and Show decides which panels are emitted. The render tree
 * is built by hand: BuildRenderTree lays out the title, breadcrumb, header and two columns, and
 * helper methods emit each panel, chart and grid from component fields. Loading runs through
 * HandleStateChange, which is called on every parameter set and on every StateManager change
 * event. LoadActivityData fetches the activity, renders it, then starts four background loads;
 * each load fills one field, clears its loading flag and re-renders. The change subscription made
 * in OnInitializedAsync is removed in Dispose.
 */
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net;
using System.Text.Json;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using ELDANOR.Common;
using ELDANOR.Data.Models.Absence;
using ELDANOR.Data.Models.Absence.Students;

namespace AttendanceStatistics.Web.Pages
{
    /// <summary>
    /// Two routes share the page. Without Graph, every panel renders. With Graph set, only the
    /// panel whose key matches renders, next to the header. For example, /activity/A1/heatmap shows
    /// only the absence pattern panel.
    /// </summary>
    [Route("/activity/{ActivityId}")]
    [Route("/activity/{ActivityId}/{Graph}")]
    public class Activity : ComponentBase, IDisposable
    {
        /// <summary>
        /// Added as a valueless attribute to every element this component emits, including inline
        /// markup strings and tooltip divs, so that stylesheet rules keyed on it match this page's
        /// elements.
        /// </summary>
        private const string CssScope = "b-n6e2scaty6";

        /// <summary>
        /// State supplies the date interval, site settings, formatting helpers and the change event
        /// that triggers reloading. Api performs every data fetch, and Notify shows load errors to
        /// the user.
        /// </summary>
        [Inject] private TranslationService Localizer { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private NotificationManager Notify { get; set; }
        [Inject] private UserAccessManager UserAccess { get; set; }
        [Inject] private StateManager State { get; set; }
        [Inject] private AbsenceApiService Api { get; set; }

        /// <summary>
        /// This is the route value as given. LoadActivityData unescapes it before querying and
        /// stops with an error notification when the decoded value is blank. The page title, child
        /// panels and report descriptors receive it unchanged.
        /// </summary>
        [Parameter] public string ActivityId { get; set; } = "";
        [Parameter] public string CourseId { get; set; } = "";

        /// <summary>
        /// Holds the chart series indexes the user has hidden by clicking the legend. The numbering
        /// is the one RenderWeeklyAbsenceChart assigns, which counts only the series enabled in
        /// site settings.
        /// </summary>
        private List<int> NotVisibleSeriesIndexes { get; set; } = new();

        /// <summary>
        /// This is null before the first load finishes, set back to null at the start of every
        /// load, and left null when a load fails. The render code therefore always reads it with
        /// the ?. operator.
        /// </summary>
        private ActivityDetails activity;
        private List<CourseType> courses;
        /// <summary>
        /// Each loading flag is set true at the start of LoadActivityData. It is cleared by its own
        /// background load and also in that method's finally block, and it is passed to its panel
        /// as IsLoading.
        /// </summary>
        private bool isLoadingStudentsAll;
        private bool isLoadingBarChart;
        private bool isLoadingHeatMap;
        private bool isLoadingCourses;
        private List<AbsenceData> students = new();
        private List<AbsenceData> studentsAll = new();
        /// <summary>
        /// Holds a deserialized copy of the API result with its values reformatted, never the
        /// instance the API returned.
        /// </summary>
        private BarChartResult barChartData = new BarChartResult();
        private List<HeatMapRow> heatMapData = new();
        /// <summary>
        /// These are axis projections of heatMapData. RebuildHeatMapProjections replaces them
        /// together, so the days, time slots and day labels always describe the same heat map rows.
        /// </summary>
        private List<int> _heatMapDays = new();
        private List<string> _heatMapTimeSlots = new();
        private List<string> _heatMapDayLabels = new();
        private List<StudentAbsenceDaysInfo> _dayToDayData = new();
        private List<DateTime> _dayToDayDates = new();
        /// <summary>
        /// This list stays empty until an activity has loaded, so the breadcrumb has no items on
        /// the first render.
        /// </summary>
        private List<Components.Shared.Breadcrumb.BreadcrumbItem> _breadcrumbs = new();
        /// <summary>
        /// Report descriptors handed to PrintPanel. SetReports rebuilds them on every load, so
        /// AdditionalData refers to the activity that was just fetched.
        /// </summary>
        private List<PrintableReport> _activityReports = new();

        /// <summary>
        /// Optional second route segment. A null or whitespace value means the full page with every
        /// panel.
        /// </summary>
        [Parameter]
        public string Graph { get; set; }

        /// <summary>
        /// Sequence numbers are literals fixed to each source position, as the renderer's diffing
        /// expects. Every element also gets the CssScope attribute. The outer three divs frame one
        /// row, and the inner grid div holds the left and right columns.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, Localizer["Activity"]);
                title.AddContent(3, ": ");
                title.AddContent(4, ActivityId);
            }));
            builder.CloseComponent();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "page-container-fluid");
            builder.AddAttribute(7, CssScope);
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "row");
            builder.AddAttribute(10, CssScope);
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "col-12");
            builder.AddAttribute(13, CssScope);

            builder.OpenComponent<Components.Shared.Breadcrumb>(14);
            builder.AddComponentParameter(15, "Items", _breadcrumbs);
            builder.CloseComponent();

            builder.OpenComponent<Components.Shared.PageHeader>(16);
            builder.AddComponentParameter(17, "Title", Localizer["Activity"]);
            // Until the activity loads, or when loading fails, the header shows the raw ActivityId
            // instead of a description.
            builder.AddComponentParameter(18, "ExtraInfo", activity?.Description ?? ActivityId);
            builder.CloseComponent();

            RenderPageHeader(builder);

            // In single-panel mode the wrapper divs keep the same element tree but get an empty
            // class, so the two-column grid styling is not applied.
            bool fullPage = string.IsNullOrWhiteSpace(Graph);
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", fullPage ? "content-grid" : "");
            builder.AddAttribute(21, CssScope);

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", fullPage ? "left-column" : "");
            builder.AddAttribute(24, CssScope);
            RenderLeftColumn(builder);
            builder.CloseElement();

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", fullPage ? "right-column" : "");
            builder.AddAttribute(27, CssScope);
            RenderRightColumn(builder);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the header: a back button, the activity description, "code | course" with an
        /// optional level, and a card showing the student count. Every value is read through
        /// activity?, so before a load finishes the header renders with empty text instead of
        /// failing.
        /// </summary>
        private void RenderPageHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "page-header");
            builder.AddAttribute(32, CssScope);

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "header-left");
            builder.AddAttribute(35, CssScope);

            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "class", "back-button");
            // The callback is created with this component as its receiver, so GoBack runs as a
            // handler of this component.
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
            builder.AddAttribute(39, CssScope);
            // AddMarkupContent inserts raw markup that no attribute call reaches, so the scope
            // attribute is written into the string itself.
            builder.AddMarkupContent(40, $"<i class=\"bi bi-arrow-left\" {CssScope}></i> ");
            builder.AddContent(41, Localizer["Back"]);
            builder.CloseElement();

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "header-info");
            builder.AddAttribute(44, CssScope);
            builder.OpenElement(45, "h1");
            builder.AddAttribute(46, CssScope);
            builder.AddContent(47, activity?.Description);
            builder.CloseElement();
            builder.OpenElement(48, "p");
            builder.AddAttribute(49, "class", "page-description");
            builder.AddAttribute(50, CssScope);
            builder.AddContent(51, activity?.ActivityCode);
            builder.AddContent(52, " | ");
            builder.AddContent(53, activity?.CourseDescription);
            // The level segment is added only when non-blank. A course with level "B" reads "code
            // | course | B", and one without a level reads just "code | course".
            if (!string.IsNullOrWhiteSpace(activity?.CourseLevel))
            {
                builder.OpenElement(54, "span");
                builder.AddAttribute(55, CssScope);
                builder.AddContent(56, " | ");
                builder.AddContent(57, activity.CourseLevel);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "header-stats");
            builder.AddAttribute(60, CssScope);
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "stat-card");
            builder.AddAttribute(63, CssScope);
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "stat-value");
            builder.AddAttribute(66, CssScope);
            builder.AddContent(67, activity?.TotalStudents);
            builder.CloseElement();
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "stat-label");
            builder.AddAttribute(70, CssScope);
            builder.AddContent(71, Localizer["Students"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Emits the left column's panels in a fixed order: weekly absence, tendency, heat map and
        /// reports. Each is gated by Show, so with a Graph value at most one of them appears.
        /// </summary>
        private void RenderLeftColumn(RenderTreeBuilder builder)
        {
            if (Show("weeklyabsence"))
            {
                RenderWeeklyAbsencePanel(builder);
            }
            if (Show("tendency"))
            {
                builder.OpenComponent<Components.Panels.AbsenceTendencyPanel>(80);
                builder.AddComponentParameter(81, "ActivityId", ActivityId);
                builder.CloseComponent();
            }
            if (Show("heatmap"))
            {
                builder.OpenComponent<Components.Shared.Panel>(82);
                builder.AddComponentParameter(83, "Title", Localizer["AbsencePattern"]);
                builder.AddComponentParameter(84, "IsLoading", isLoadingHeatMap);
                // A null or empty heat map list makes the panel show its empty message instead of
                // the chart.
                builder.AddComponentParameter(85, "IsEmpty", heatMapData == null || !heatMapData.Any());
                builder.AddComponentParameter(86, "EmptyMessage", Localizer["NoDataAvailable"]);
                builder.AddComponentParameter(87, "IsCollapsible", true);
                builder.AddComponentParameter(88, "PersistKey", "activity-absence-pattern");
                builder.AddAttribute(89, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<Components.Charts.ActivityHeatMap>(90);
                    content.AddComponentParameter(91, "Data", heatMapData);
                    content.AddComponentParameter(92, "Days", _heatMapDays);
                    content.AddComponentParameter(93, "TimeSlots", _heatMapTimeSlots);
                    content.AddComponentParameter(94, "DayLabels", _heatMapDayLabels);
                    content.CloseComponent();
                }));
                builder.CloseComponent();
            }
            if (Show("reports"))
            {
                builder.OpenComponent<Components.Panels.PrintPanel>(95);
                builder.AddComponentParameter(96, "Reports", _activityReports);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Wraps the weekly chart in a collapsible panel. The panel's IsEmpty uses the same null or
        /// empty test as the chart method, so the empty message and the missing chart go together.
        /// </summary>
        private void RenderWeeklyAbsencePanel(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Components.Shared.Panel>(100);
            builder.AddComponentParameter(101, "Title", Localizer["WeeklyAbsence"]);
            builder.AddComponentParameter(102, "Icon", "bi bi-bar-chart-fill");
            builder.AddComponentParameter(103, "IsLoading", isLoadingBarChart);
            builder.AddComponentParameter(104, "IsEmpty", barChartData?.Items == null || !barChartData.Items.Any());
            builder.AddComponentParameter(105, "EmptyMessage", Localizer["NoDataAvailable"]);
            builder.AddComponentParameter(106, "IsCollapsible", true);
            builder.AddComponentParameter(107, "PersistKey", "activity-weekly-absence");
            // The chart method is passed as a method group. The panel decides when, or whether,
            // the chart fragment renders.
            builder.AddAttribute(108, "ChildContent", (RenderFragment)RenderWeeklyAbsenceChart);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds a column chart with one series per absence category, plus styled category and
        /// value axes and a legend at the bottom. When there are no items it emits nothing and
        /// leaves the panel's empty message to speak.
        /// </summary>
        private void RenderWeeklyAbsenceChart(RenderTreeBuilder builder)
        {
            if (barChartData?.Items == null || !barChartData.Items.Any())
            {
                return;
            }

            // Series indexes count only the series that are actually emitted. Present always takes
            // 0, and each enabled series after it takes the next number via ++index. For example,
            // with Late disabled and Legal and Illegal enabled, Legal gets 1 and Illegal gets 2.
            // These indexes must match NotVisibleSeriesIndexes.
            int index = 0;
            builder.OpenComponent<TelerikChart>(110);
            builder.AddComponentParameter(111, "Height", "300px");
            // Legend clicks toggle a series' entry in NotVisibleSeriesIndexes. The receiver is
            // this component, so the change takes effect when the chart is rendered again.
            builder.AddComponentParameter(112, "OnLegendItemClick", EventCallback.Factory.Create<ChartLegendItemClickEventArgs>(this, OnLegendClickHandler));
            builder.AddAttribute(113, "ChildContent", (RenderFragment)(chart =>
            {
                chart.OpenComponent<ChartSeriesItems>(114);
                chart.AddAttribute(115, "ChildContent", (RenderFragment)(series =>
                {
                    // Labels, colors and visibility switches are read from site settings each time
                    // the series render, so a settings change shows on the next render.
                    var labels = State.SiteSettings.languageSettings;
                    var colors = State.SiteSettings.absSettings;
                    var visible = State.SiteSettings.webSiteSettings;

                    // The Present series is always shown. Late, Legal and Illegal each depend on
                    // their own Absence_Show switch.
                    RenderAbsenceSeries(series, labels.PresentLabel, "Present", colors.AbsenceColorPresent, index, item => item.Present);
                    if (visible.Absence_ShowLate)
                    {
                        RenderAbsenceSeries(series, labels.LateLabel, "Late", colors.AbsenceColorLate, ++index, item => item.Late);
                    }
                    if (visible.Absence_ShowLegal)
                    {
                        RenderAbsenceSeries(series, labels.LegalLabel, "Legal", colors.AbsenceColorLegal, ++index, item => item.Legal);
                    }
                    if (visible.Absence_ShowIllegal)
                    {
                        RenderAbsenceSeries(series, labels.IllegalLabel, "Illegal", colors.AbsenceColorIllegal, ++index, item => item.Illegal);
                    }
                }));
                chart.CloseComponent();

                // The category axis and the value axis get the same label color, font and major
                // gridlines. Minor gridlines and major ticks are switched off on both.
                chart.OpenComponent<ChartCategoryAxes>(116);
                chart.AddAttribute(117, "ChildContent", (RenderFragment)(axes =>
                {
                    axes.OpenComponent<ChartCategoryAxis>(118);
                    axes.AddAttribute(119, "ChildContent", (RenderFragment)(axis =>
                    {
                        axis.OpenComponent<ChartCategoryAxisLabels>(120);
                        axis.AddComponentParameter(121, "Color", "#6c757d");
                        axis.AddComponentParameter(122, "Font", "12px Helvetica, Arial, sans-serif");
                        axis.CloseComponent();
                        axis.OpenComponent<ChartCategoryAxisMajorGridLines>(123);
                        axis.AddComponentParameter(124, "Color", "#e9ecef");
                        axis.AddComponentParameter(125, "Width", (double?)1);
                        axis.CloseComponent();
                        axis.OpenComponent<ChartCategoryAxisMinorGridLines>(126);
                        axis.AddComponentParameter(127, "Visible", false);
                        axis.CloseComponent();
                        axis.OpenComponent<ChartCategoryAxisMajorTicks>(128);
                        axis.AddComponentParameter(129, "Visible", false);
                        axis.CloseComponent();
                    }));
                    axes.CloseComponent();
                }));
                chart.CloseComponent();

                chart.OpenComponent<ChartValueAxes>(130);
                chart.AddAttribute(131, "ChildContent", (RenderFragment)(axes =>
                {
                    axes.OpenComponent<ChartValueAxis>(132);
                    axes.AddAttribute(133, "ChildContent", (RenderFragment)(axis =>
                    {
                        axis.OpenComponent<ChartValueAxisLabels>(134);
                        axis.AddComponentParameter(135, "Color", "#6c757d");
                        axis.AddComponentParameter(136, "Font", "12px Helvetica, Arial, sans-serif");
                        axis.CloseComponent();
                        axis.OpenComponent<ChartValueAxisMajorGridLines>(137);
                        axis.AddComponentParameter(138, "Color", "#e9ecef");
                        axis.AddComponentParameter(139, "Width", (double?)1);
                        axis.CloseComponent();
                        axis.OpenComponent<ChartValueAxisMinorGridLines>(140);
                        axis.AddComponentParameter(141, "Visible", false);
                        axis.CloseComponent();
                        axis.OpenComponent<ChartValueAxisMajorTicks>(142);
                        axis.AddComponentParameter(143, "Visible", false);
                        axis.CloseComponent();
                    }));
                    axes.CloseComponent();
                }));
                chart.CloseComponent();

                chart.OpenComponent<ChartLegend>(144);
                chart.AddComponentParameter(145, "Visible", true);
                chart.AddComponentParameter(146, "Position", (ChartLegendPosition?)ChartLegendPosition.Bottom);
                chart.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits one column series bound to barChartData.Items. The chart reads values through the
        /// Field property name, while the value delegate is used only to print the tooltip. Calls
        /// reuse the same sequence numbers, like iterations of a loop.
        /// </summary>
        private void RenderAbsenceSeries(RenderTreeBuilder builder, string name, string field, string color, int index, Func<BarChartItem, object> value)
        {
            builder.OpenComponent<ChartSeries>(150);
            builder.AddComponentParameter(151, "Type", (ChartSeriesType?)ChartSeriesType.Column);
            builder.AddComponentParameter(152, "Name", name);
            builder.AddComponentParameter(153, "Visible", GetSeriesVisibility(index));
            // All series share one item list. Each reads a different Field, and all of them are
            // grouped on WeekNumber as their category.
            builder.AddComponentParameter(154, "Data", (IEnumerable<object>)barChartData.Items);
            builder.AddComponentParameter(155, "Field", field);
            builder.AddComponentParameter(156, "CategoryField", "WeekNumber");
            builder.AddComponentParameter(157, "Color", color);
            builder.AddAttribute(158, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<ChartSeriesTooltip>(159);
                content.AddComponentParameter(160, "Visible", true);
                // Items that are not BarChartItem produce an empty tooltip. For an item whose Late
                // value is 3, the Late tooltip reads "<late label>: 3 <unit>", where the unit
                // label comes from State.GetAbsenceUnitLabel and is passed through the localizer.
                content.AddAttribute(161, "Template", (RenderFragment<ChartSeriesTooltipTemplateContext>)(context => tooltip =>
                {
                    if (context.DataItem is BarChartItem item)
                    {
                        tooltip.OpenElement(162, "div");
                        tooltip.AddAttribute(163, "class", "chart-tooltip");
                        tooltip.AddAttribute(164, CssScope);
                        tooltip.AddContent(165, name);
                        tooltip.AddContent(166, ": ");
                        tooltip.AddContent(167, value(item));
                        tooltip.AddContent(168, " ");
                        tooltip.AddContent(169, Localizer[State.GetAbsenceUnitLabel()]);
                        tooltip.CloseElement();
                    }
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits the right column's panels in a fixed order: registered absences, students on this
        /// activity, students on all activities, courses, continuous days, protocol and day-to-day.
        /// Each is gated by Show.
        /// </summary>
        private void RenderRightColumn(RenderTreeBuilder builder)
        {
            if (Show("events"))
            {
                builder.OpenComponent<Components.Panels.RegisteredAbsencesPanel>(200);
                builder.AddComponentParameter(201, "ActivityId", ActivityId);
                builder.AddComponentParameter(202, "IsCollapsible", true);
                builder.CloseComponent();
            }
            if (Show("students"))
            {
                builder.OpenComponent<Components.Shared.Panel>(203);
                // The count in the title comes from activity.TotalStudents, not from the length of
                // the students list, and it shows 0 until an activity has loaded.
                builder.AddComponentParameter(204, "Title", $"{Localizer["StudentsAbsenceOnThisActivity"]} ({activity?.TotalStudents ?? 0})");
                builder.AddComponentParameter(205, "Icon", "bi-person");
                builder.AddComponentParameter(206, "IsEmpty", students == null || !students.Any());
                builder.AddComponentParameter(207, "EmptyMessage", Localizer["NoStudentsForSelectedPeriod"]);
                builder.AddComponentParameter(208, "IsCollapsible", true);
                builder.AddComponentParameter(209, "PersistKey", "activity-students");
                // Both student panels render through RenderStudentGrid. One uses the activity's
                // own students list, and the other uses studentsAll.
                builder.AddAttribute(210, "ChildContent", (RenderFragment)(content => RenderStudentGrid(content, students)));
                builder.CloseComponent();
            }
            if (Show("studentsall"))
            {
                builder.OpenComponent<Components.Shared.Panel>(211);
                // Unlike the panel above, this count is the number of rows loaded into
                // studentsAll.
                builder.AddComponentParameter(212, "Title", $"{Localizer["StudentsAbsenceOnAllActivities"]} ({studentsAll?.Count ?? 0})");
                builder.AddComponentParameter(213, "Icon", "bi-person");
                builder.AddComponentParameter(214, "IsLoading", isLoadingStudentsAll);
                builder.AddComponentParameter(215, "IsEmpty", studentsAll == null || !studentsAll.Any());
                builder.AddComponentParameter(216, "EmptyMessage", Localizer["NoStudentsForSelectedPeriod"]);
                builder.AddComponentParameter(217, "IsCollapsible", true);
                builder.AddComponentParameter(218, "PersistKey", "activity-students");
                builder.AddAttribute(219, "ChildContent", (RenderFragment)(content => RenderStudentGrid(content, studentsAll)));
                builder.CloseComponent();
            }
            if (Show("courses"))
            {
                builder.OpenComponent<Components.Shared.Panel>(220);
                builder.AddComponentParameter(221, "Title", Localizer["CoursesOnActivity"]);
                builder.AddComponentParameter(222, "Icon", "bi-briefcase");
                builder.AddComponentParameter(223, "IsLoading", isLoadingCourses);
                builder.AddComponentParameter(224, "IsEmpty", courses == null || !courses.Any());
                builder.AddComponentParameter(225, "EmptyMessage", Localizer["NoDataAvailable"]);
                builder.AddComponentParameter(226, "IsCollapsible", true);
                builder.AddComponentParameter(227, "PersistKey", "activity-courses");
                builder.AddAttribute(228, "ChildContent", (RenderFragment)RenderCoursesGrid);
                builder.CloseComponent();
            }
            if (Show("continuousdays"))
            {
                builder.OpenComponent<Components.Panels.ContinuousDaysPanel>(229);
                builder.AddComponentParameter(230, "ActivityId", ActivityId);
                builder.CloseComponent();
            }
            if (Show("protocol"))
            {
                builder.OpenComponent<Components.Panels.ProtocolOverviewPanel>(231);
                builder.AddComponentParameter(232, "ActivityId", ActivityId);
                builder.CloseComponent();
            }
            if (Show("daytoday"))
            {
                builder.OpenComponent<Components.Panels.DayToDayReportPanel>(233);
                builder.AddComponentParameter(234, "ActivityId", ActivityId);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Shows absence rows in a grid without the present column, with a trend column and a
        /// totals footer. Paging is replaced by virtual scrolling over a fixed 500px height with
        /// 40px rows.
        /// </summary>
        private void RenderStudentGrid(RenderTreeBuilder builder, List<AbsenceData> items)
        {
            builder.OpenComponent<Components.Shared.StudentAbsenceGrid>(250);
            // The list is passed as IReadOnlyCollection, so the grid's parameter receives the same
            // list instance that the page replaces on reload.
            builder.AddComponentParameter(251, "Items", (IReadOnlyCollection<AbsenceData>)items);
            builder.AddComponentParameter(252, "ShowPresentColumn", false);
            builder.AddComponentParameter(253, "ShowTrend", true);
            builder.AddComponentParameter(254, "ShowTotalFooter", true);
            builder.AddComponentParameter(255, "Pageable", false);
            builder.AddComponentParameter(256, "ScrollMode", GridScrollMode.Virtual);
            builder.AddComponentParameter(257, "RowHeight", 40m);
            builder.AddComponentParameter(258, "Height", "500px");
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the activity's courses in a sortable grid with filter menus. Clicking a row
        /// opens that course, and a link column opens the course within this activity. It emits
        /// nothing when the course list is null or empty.
        /// </summary>
        private void RenderCoursesGrid(RenderTreeBuilder builder)
        {
            if (courses == null || !courses.Any())
            {
                return;
            }

            builder.OpenComponent<TelerikGrid<CourseType>>(270);
            builder.AddComponentParameter(271, "Data", courses);
            builder.AddComponentParameter(272, "Height", "300px");
            builder.AddComponentParameter(273, "Pageable", false);
            builder.AddComponentParameter(274, "Sortable", true);
            builder.AddComponentParameter(275, "Groupable", false);
            // A row click goes to HandleRowClick, which navigates to course/{Course}.
            builder.AddComponentParameter(276, "OnRowClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, HandleRowClick));
            builder.AddComponentParameter(277, "FilterMode", GridFilterMode.FilterMenu);
            builder.AddAttribute(278, "GridColumns", (RenderFragment)(columns =>
            {
                RenderColumn(columns, "Course", Localizer["Course"], "120px", null);
                RenderColumn(columns, "Activity", Localizer["Activity"], "100px", null);
                // This column has no Field, so it is not bound to a property. Its template builds
                // a link from the row's Activity and Course values.
                RenderColumn(columns, null, Localizer["CoursesOnActivity"], "120px", context => cell =>
                {
                    var course = context as CourseType;
                    cell.OpenElement(280, "div");
                    // Stopping click propagation here keeps a click on the link from also reaching
                    // the grid's OnRowClick, which would start a second navigation.
                    cell.AddEventStopPropagationAttribute(281, "onclick", true);
                    cell.AddAttribute(282, CssScope);
                    cell.OpenElement(283, "a");
                    // For example, Activity "A1" and Course "C2" give the relative href
                    // "activity/A1/course/C2" and the text "A1 - C2".
                    cell.AddAttribute(284, "href", "activity/" + course.Activity + "/course/" + course.Course);
                    cell.AddAttribute(285, "class", "student-link HiddenInPrint");
                    cell.AddAttribute(286, CssScope);
                    cell.AddContent(287, course.Activity + " - " + course.Course);
                    cell.CloseElement();
                    cell.CloseElement();
                });
                RenderColumn(columns, "ActivityType", Localizer["ActivityType"], "100px", null);
                RenderColumn(columns, "CourseLevel", Localizer["Level"], "100px", null);
                RenderColumn(columns, "Description", Localizer["Description"], "100px", null);
                RenderColumn(columns, "LastDate", Localizer["Date"], "120px", context => cell =>
                {
                    // The "d" format prints LastDate as a short date in the current culture. A
                    // context that is not a CourseType yields null content, which leaves the cell
                    // empty.
                    cell.AddContent(288, (context as CourseType)?.LastDate.ToString("d"));
                });
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds a grid column. A null field leaves the column unbound, and a null template leaves
        /// the grid's default cell rendering in place.
        /// </summary>
        private void RenderColumn(RenderTreeBuilder builder, string field, string title, string width, RenderFragment<object> template)
        {
            builder.OpenComponent<GridColumn>(290);
            if (field != null)
            {
                builder.AddComponentParameter(291, "Field", field);
            }
            builder.AddComponentParameter(292, "Title", title);
            builder.AddComponentParameter(293, "Width", width);
            if (template != null)
            {
                builder.AddAttribute(294, "Template", template);
            }
            builder.CloseComponent();
        }

        /// <summary>
        /// Returns true for every panel when Graph is blank. Otherwise it returns true only for a
        /// case-insensitive match, so "HeatMap" selects the "heatmap" panel.
        /// </summary>
        private bool Show(string graphName)
        {
            return String.IsNullOrWhiteSpace(Graph) ||
                   string.Equals(Graph, graphName, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Subscribing here means every StateManager change, such as a new interval or filter,
        /// reloads the page through HandleStateChange.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            State.OnChange += HandleStateChange;
        }

        /// <summary>
        /// Removing the handler stops the StateManager from calling back into this page after it
        /// has been disposed.
        /// </summary>
        public void Dispose()
        {
            State.OnChange -= HandleStateChange;
        }

        /// <summary>
        /// Users with a negative access level are sent to the application root instead of loading
        /// data. Otherwise a load is started without being awaited, so this method returns once
        /// LoadActivityData reaches its first await.
        /// </summary>
        private async void HandleStateChange()
        {
            if (UserAccess.UserAccessLevel < 0)
            {
                Navigation.NavigateTo("", false);
                return;
            }
            LoadActivityData();
        }

        /// <summary>
        /// Each time parameters are set, including a change of ActivityId or Graph while the page
        /// stays mounted, the access check and the full reload run again.
        /// </summary>
        protected override void OnParametersSet()
        {
            HandleStateChange();
        }
        /// <summary>
        /// Builds three printable report descriptors: a students report, a course details report
        /// and a protocol report. Each is keyed on the route ActivityId, carries the loaded
        /// activity as extra data, and names its title and description by localization key. A
        /// render is then requested so PrintPanel receives the new list.
        /// </summary>
        void SetReports()
        {
            _activityReports = new()
            {
                new ()
                {
                    ReportKey = ReportKey.StudentsActivity,
                    NameKey = "PrintStudentsActivityReport",
                    DescriptionKey = "PrintStudentsActivityReportDesc",
                    SearchObject = ActivityId,
                    AdditionalData = activity
                },
                new ()
                {
                    ReportKey = ReportKey.CourseDetailsReport,
                    NameKey = "PrintCourseDetailsReport",
                    DescriptionKey = "PrintCourseDetailsReportDesc",
                    SearchObject = ActivityId,
                    AdditionalData = activity
                },
                new ()
                {
                    ReportKey = ReportKey.ActivityProtocol,
                    NameKey = "PrintProtocolReport",
                    DescriptionKey = "PrintProtocolReportDesc",
                    SearchObject = ActivityId,
                    AdditionalData = activity
                }
            };
            StateHasChanged();
        }
        /// <summary>
        /// Loads the activity first, because the reports, student list and breadcrumbs depend on
        /// it. It then starts four independent loads, each of which sets its own field and flag and
        /// re-renders. Errors raised while fetching the activity are caught here. Errors raised
        /// inside the background loads are handled by LoadInBackground.
        /// </summary>
        private async Task LoadActivityData()
        {
            isLoadingStudentsAll = true;
            isLoadingBarChart = true;
            isLoadingHeatMap = true;
            isLoadingCourses = true;

            // Clearing the activity first makes the header fall back to the route id until the new
            // activity arrives or the load fails.
            activity = null;
            try
            {
                // Percent-escapes are decoded, so "A%201" becomes "A 1". A value that is blank
                // after decoding stops the load with an error notification, and the finally block
                // still clears the flags.
                string decodedActivityId = Uri.UnescapeDataString(ActivityId);
                if (string.IsNullOrWhiteSpace(decodedActivityId))
                {
                    Notify.ShowErrorNotification(Localizer["ActivityNotFound"]);
                    return;
                }

                // Every query in this load uses the same date interval, taken from the selection
                // stored under the "Global" key or from its default.
                var interval = State.GetSelectedIntervalOrDefault("Global");
                activity = await Api.GetActivityInfoAsync(decodedActivityId, interval.FromDate, interval.ToDate);
                SetReports();
                students = activity.Students;

                // UI should render base information even if secondary data is still loading.
                StateHasChanged();

                _breadcrumbs = new List<Components.Shared.Breadcrumb.BreadcrumbItem>
                {
                    new Components.Shared.Breadcrumb.BreadcrumbItem { Label = Localizer["Overview"], Url = "/" },
                    new Components.Shared.Breadcrumb.BreadcrumbItem { Label = Localizer["MyActivities"], Url = "/myactivities" },
                    new Components.Shared.Breadcrumb.BreadcrumbItem { Label = activity.Description ?? Localizer["Activity"] }
                };

                // The discarded tasks are not awaited. Each load sets its own field, clears its
                // own flag and calls StateHasChanged, so panels fill in independently as their
                // data arrives.
                _ = LoadInBackground(async () =>
                {
                    var data = await Api.GetActivityStudentsAllAsync(ActivityId, interval.FromDate, interval.ToDate, State.OnlyActive);
                    studentsAll = data;
                    // Sorting puts the highest absence percentage first, so rows at 12.5, 3 and 8
                    // are shown as 12.5, 8, 3.
                    studentsAll = studentsAll.OrderByDescending(x => x.AbsencePercent).ToList();
                    isLoadingStudentsAll = false;
                    StateHasChanged();
                });

                _ = LoadInBackground(async () =>
                {
                    BarChartResult tempChart = await Api.GetActivityBarChartAsync(decodedActivityId, interval.FromDate, interval.ToDate, State.OnlyActive);
                    // Serializing and deserializing with System.Text.Json gives a separate copy,
                    // so the reformatting below changes the copy and not the API's object. A null
                    // result falls back to an empty BarChartResult.
                    barChartData = JsonSerializer.Deserialize<BarChartResult>(JsonSerializer.Serialize(tempChart)) ?? new BarChartResult();
                    foreach (var item in barChartData.Items)
                    {
                        // Each value is passed through State.FormatAbsenceValue and parsed back to
                        // float with the current culture, so the chart plots the value in the form
                        // that method produces. Missing values are treated as 0.
                        item.Present = float.Parse(State.FormatAbsenceValue(item?.Present ?? 0));
                        item.Late = float.Parse(State.FormatAbsenceValue(item?.Late ?? 0));
                        item.Legal = float.Parse(State.FormatAbsenceValue(item?.Legal ?? 0));
                        item.Illegal = float.Parse(State.FormatAbsenceValue(item?.Illegal ?? 0));
                    }
                    isLoadingBarChart = false;
                    StateHasChanged();
                });

                _ = LoadInBackground(async () =>
                {
                    // The returned rows replace heatMapData, and the day and time-slot axes are
                    // rebuilt from them before the loading flag is cleared.
                    heatMapData = await Api.GetHeatMapDataAsync(decodedActivityId, ObjectTypes.Activity, interval.FromDate, interval.ToDate, true);
                    RebuildHeatMapProjections();
                    isLoadingHeatMap = false;
                    StateHasChanged();
                });

                _ = LoadInBackground(async () =>
                {
                    // The course list replaces courses wholesale. A null result makes the courses
                    // panel show its empty message.
                    courses = await Api.GetActivityCoursesAsync(decodedActivityId, interval.FromDate, interval.ToDate, State.OnlyActive);
                    isLoadingCourses = false;
                    StateHasChanged();
                });
            }
            catch (UnauthorizedAccessException)
            {
                Notify.ShowErrorNotification(Localizer["UnauthorizedAccess"]);
            }
            catch (HttpRequestException hex)
            {
                // A 404 from the activity request ends the load without any notification. Every
                // other HTTP failure is reported with its exception.
                if (hex.StatusCode == HttpStatusCode.NotFound)
                    return;
                Notify.ShowErrorNotification(Localizer["ErrorLoadingActivity"], hex);
            }
            catch (Exception ex)
            {
                Notify.ShowErrorNotification(Localizer["ErrorLoadingActivity"], ex);
            }
            finally
            {
                // Every exit path, including the blank-id return and each caught error, clears all
                // four loading flags and requests a render, so no panel is left showing its
                // loading state.
                isLoadingStudentsAll = false;
                isLoadingBarChart = false;
                isLoadingHeatMap = false;
                isLoadingCourses = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Runs one load on the thread pool and catches any exception from it. The callers do not
        /// await this task, so these errors would otherwise go unobserved. A failure shows a
        /// notification and requests a render through InvokeAsync.
        /// </summary>
        private async Task LoadInBackground(Func<Task> load)
        {
            try
            {
                await Task.Run(load);
            }
            catch (Exception ex)
            {
                Notify.ShowErrorNotification(Localizer["ErrorLoadingActivity"], ex);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Derives the heat map axes from the rows. Days are distinct values in ascending order,
        /// time slots are distinct start times in chronological order, and day labels come one per
        /// day. A null row list resets all three to empty lists.
        /// </summary>
        private void RebuildHeatMapProjections()
        {
            if (heatMapData == null)
            {
                _heatMapDays = new();
                _heatMapTimeSlots = new();
                _heatMapDayLabels = new();
                return;
            }
            _heatMapDays = heatMapData.Select(r => r.Day).Distinct().OrderBy(d => d).ToList();
            // A null StartTime becomes an empty string. Values that do not parse as TimeSpan sort
            // after every valid time, so "13:00", "08:15" and "" are ordered "08:15", "13:00", "".
            _heatMapTimeSlots = heatMapData.Select(r => r.StartTime ?? "")
                .Distinct()
                .OrderBy(t => TimeSpan.TryParse(t, out var ts) ? ts : TimeSpan.MaxValue)
                .ToList();
            _heatMapDayLabels = _heatMapDays.Select(GetDayLabel).ToList();
        }

        /// <summary>
        /// Casts the day number to DayOfWeek, where 0 is Sunday, and returns the current culture's
        /// shortest day name. For example, 1 gives "Mo" in English cultures. Numbers outside 0 to 6
        /// make GetShortestDayName throw ArgumentOutOfRangeException.
        /// </summary>
        private string GetDayLabel(int day)
        {
            return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetShortestDayName((DayOfWeek)day);
        }

        /// <summary>
        /// Navigates to the activities list, not the previous browser history entry.
        /// </summary>
        private void GoBack()
        {
            Navigation.SafeNavigateTo($"myactivities", false);
        }

        /// <summary>
        /// Rows that are not CourseType are ignored. For a course "C2", this navigates to
        /// "course/C2".
        /// </summary>
        private void HandleRowClick(GridRowClickEventArgs args)
        {
            if (args.Item is CourseType course)
            {
                Navigation.SafeNavigateTo($"course/{course.Course}", false);
            }
        }
        /// <summary>
        /// Toggles the clicked series: an index in the hidden list is removed, and any other index
        /// is added. Clicking Late (index 1) twice hides it and then shows it again on the
        /// following renders.
        /// </summary>
        private void OnLegendClickHandler(ChartLegendItemClickEventArgs args)
        {
            if (NotVisibleSeriesIndexes.Contains(args.SeriesIndex))
            {
                NotVisibleSeriesIndexes.Remove(args.SeriesIndex);
            }
            else
            {
                NotVisibleSeriesIndexes.Add(args.SeriesIndex);
            }
        }

        /// <summary>
        /// A series is visible unless its index is in the hidden list, so all series start visible.
        /// </summary>
        bool GetSeriesVisibility(int idx)
        {
            return !NotVisibleSeriesIndexes.Contains(idx);
        }
    }
}
