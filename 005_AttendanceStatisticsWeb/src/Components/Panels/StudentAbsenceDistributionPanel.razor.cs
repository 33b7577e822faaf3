/*
 * Shows one student's absence breakdown inside a shared Panel: a pie chart, a clickable legend,
 * percentage cards and optional derived counts. A load starts whenever parameters are set and
 * whenever State raises OnChange. LoadData fetches the record for the date range that State
 * resolves, recomputes every percentage and count field, builds the slice list and re-renders. The
 * render tree is written by hand across several helper methods, and each helper keeps to its own
 * fixed band of sequence numbers. A small script registers the JavaScript label function that the
 * chart refers to by name.
 */
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Panel = AttendanceStatistics.Web.Components.Shared.Panel;

namespace AttendanceStatistics.Web.Components.Panels
{
    public class StudentAbsenceDistributionPanel : ComponentBase, IDisposable
    {
        [Inject] private AbsenceApiService Api { get; set; }
        [Inject] private StateManager State { get; set; }
        [Inject] private TranslationService Localizer { get; set; }
        [Inject] private NotificationManager Notify { get; set; }

        [Parameter] public string StudentId { get; set; }
        [Parameter] public DateTime? StartDate { get; set; }
        [Parameter] public DateTime? EndDate { get; set; }

        private bool _isLoading;
        private bool _showCalculations = true;
        /// <summary>
        /// Every LoadData call increments this counter. A load only publishes its results, its
        /// error or the end of loading while its captured number still matches, so an older
        /// response that arrives late is dropped.
        /// </summary>
        private int _loadVersion;

        // Pie chart data
        private List<ChartDataPoint> _pieChartData;
        /// <summary>
        /// These are percentages of the record's TotalMinutes. ResetStats sets all of them back to
        /// 0.
        /// </summary>
        private double _absencePercent;
        private double _legalPercent;
        private double _illegalPercent;
        private double _latePercent;

        // Calculation values
        private double _totalAbsenceMinutes;
        /// <summary>
        /// LoadData derives these by integer division, so partial days and partial late incidents
        /// are truncated.
        /// </summary>
        private int _daysAbsent;
        private int _lateCount;

        /// <summary>
        /// Only slices whose IsVisible is set are passed to the chart, so hiding one in the legend
        /// removes it from the pie. The full list still feeds the legend.
        /// </summary>
        private List<ChartDataPoint> PieChartData => _pieChartData.Where(x => x.IsVisible).ToList();

        /// <summary>
        /// In the derived counts, 480 absence minutes count as one school day and 15 late minutes
        /// count as one late incident.
        /// </summary>
        private const int MinutesPerSchoolDay = 480;
        private const int MinutesPerLateIncident = 15;

        // Scope attribute matching the component's isolated stylesheet.
        private const string CssScope = "b-3r2e5fbhja";

        /// <summary>
        /// Defines a global function that the series labels name through their Template parameter.
        /// It rounds to two decimals, and parseFloat then drops trailing zeros: 12.5 shows as
        /// "category: 12.5%" and 33.333 as "33.33%". A null or undefined value yields an empty
        /// label.
        /// </summary>
        private const string ChartLabelScript =
            "<script " + CssScope + ">\n" +
            "    window.myChartLabelTemplate = function(context) {\n" +
            "        if (context.value !== null && context.value !== undefined) {\n" +
            "            var fixedValue = Number(context.value).toFixed(2);\n" +
            "            var cleanValue = parseFloat(fixedValue);\n" +
            "\n" +
            "            return context.category + \": \" + cleanValue + \"%\";\n" +
            "        }\n" +
            "        return \"\";\n" +
            "    };\n" +
            "</script>";

        /// <summary>
        /// This only subscribes. The first load comes from OnParametersSetAsync, which Blazor runs
        /// after initialization.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            State.OnChange += HandleStateChange;
        }

        /// <summary>
        /// Reloads each time the parent sets parameters, even when StudentId and the dates are
        /// unchanged.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            HandleStateChange();
        }

        /// <summary>
        /// Unsubscribes so that State no longer calls into this component after disposal.
        /// </summary>
        public void Dispose()
        {
            State.OnChange -= HandleStateChange;
        }

        /// <summary>
        /// Starts a load without awaiting it. LoadData's version check sorts out overlapping calls
        /// from parameter changes and state events.
        /// </summary>
        private async void HandleStateChange() => _ = LoadData();

        private async Task LoadData()
        {
            // Captures this call's number before the await. Any later call bumps the counter and
            // makes this call stale.
            var version = ++_loadVersion;
            _isLoading = true;

            try
            {
                // Resolves the range under the StudentDetail context from the StartDate and
                // EndDate parameters, either of which may be null.
                var (start, end) = State.GetDateRange("StudentDetail", StartDate, EndDate);

                var record = await Api.GetStudentAbsenceAsync(StudentId, start, end);

                // A newer load has started, so this result is dropped without touching any fields.
                // The finally block also skips its work, leaving the newer call to clear the
                // loading flag.
                if (version != _loadVersion)
                    return;

                // Clearing first means a record with zero TotalMinutes leaves every value at 0 and
                // the slice list null, which the panel reports as empty.
                ResetStats();

                if (record.TotalMinutes > 0)
                {
                    var total = (double)record.TotalMinutes;
                    // Example: TotalMinutes 2400 with Illegal 300, Late 60 and Legal 180 gives 540
                    // absence minutes. That yields 22.5% absence, 7.5% legal, 12.5% illegal and
                    // 2.5% late.
                    var absenceMinutes = record.Illegal + record.Late + record.Legal;

                    _totalAbsenceMinutes = absenceMinutes;
                    _absencePercent = (absenceMinutes / total) * 100.0;
                    _legalPercent = (record.Legal / total) * 100.0;
                    _illegalPercent = (record.Illegal / total) * 100.0;
                    _latePercent = (record.Late / total) * 100.0;

                    // Integer division: 540 absence minutes give 1 day, and Late 60 gives 4 late
                    // incidents.
                    _daysAbsent = absenceMinutes / MinutesPerSchoolDay;
                    _lateCount = record.Late / MinutesPerLateIncident;

                    _pieChartData = BuildPieChartData(record, total);
                }
            }
            catch (Exception ex)
            {
                // An error from a stale load is ignored, so it neither notifies the user nor
                // overwrites the newer load's values.
                if (version != _loadVersion)
                    return;
                Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
                ResetStats();
            }
            finally
            {
                // Only the latest call ends the loading state and re-renders.
                if (version == _loadVersion)
                {
                    _isLoading = false;
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Returns every derived value to its empty state. The null slice list is what the IsEmpty
        /// check in BuildRenderTree reads.
        /// </summary>
        private void ResetStats()
        {
            _pieChartData = null;
            _absencePercent = 0;
            _legalPercent = 0;
            _illegalPercent = 0;
            _latePercent = 0;
            _totalAbsenceMinutes = 0;
            _daysAbsent = 0;
            _lateCount = 0;
        }

        /// <summary>
        /// One slice per non-empty absence type, skipping any type the web site
        /// settings hide. Empty ⇒ null, which the panel's IsEmpty gate already keys off.
        /// </summary>
        private List<ChartDataPoint> BuildPieChartData(ELDANOR.Data.Models.Absence.AbsenceData record, double total)
        {
            var settings = State.SiteSettings.absSettings;
            var data = new List<ChartDataPoint>();

            // Each slice is a percentage of the same total the cards use. A type with 0 minutes
            // produces no slice.
            void AddSlice(string key, double minutes, string color)
            {
                var percent = minutes / total * 100.0;
                if (percent > 0)
                {
                    data.Add(new ChartDataPoint { Category = key, Value = percent, Color = color });
                }
            }

            // The Present slice is always considered. Each absence type also needs its website
            // setting switched on.
            AddSlice(State.SiteSettings.languageSettings.PresentLabel, record.Present, settings.AbsenceColorPresent);
            if (State.SiteSettings.webSiteSettings.Absence_ShowLate)
                AddSlice(State.SiteSettings.languageSettings.LateLabel, record.Late, settings.AbsenceColorLate);
            if (State.SiteSettings.webSiteSettings.Absence_ShowLegal)
                AddSlice(State.SiteSettings.languageSettings.LegalLabel, record.Legal, settings.AbsenceColorLegal);
            if (State.SiteSettings.webSiteSettings.Absence_ShowIllegal)
                AddSlice(State.SiteSettings.languageSettings.IllegalLabel, record.Illegal, settings.AbsenceColorIllegal);

            return data.Count > 0 ? data : null;
        }

        private static void ToggleSliceVisibility(ChartDataPoint item)
        {
            // Flips IsVisible on the shared ChartDataPoint in place. The click's EventCallback
            // re-renders, after which PieChartData leaves the item out of the chart and the legend
            // shows it grayed.
            item.IsVisible = !item.IsVisible;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Panel receives the chart layout as ChildContent and the toggle buttons as
            // HeaderActions. The jump from sequence 8 to 25 leaves sequences 9–24 for the header
            // helpers.
            builder.OpenComponent<Panel>(0);
            builder.AddComponentParameter(1, "Title", (string)Localizer["AbsenceByType"]);
            builder.AddComponentParameter(2, "Icon", "bi bi-pie-chart");
            builder.AddComponentParameter(3, "IsCollapsible", true);
            builder.AddComponentParameter(4, "PersistKey", "student-absence-distribution");
            builder.AddComponentParameter(5, "IsLoading", _isLoading);
            // Empty is never reported during a load, so the panel shows its loading state rather
            // than the empty message while a fetch runs.
            builder.AddComponentParameter(6, "IsEmpty", !_isLoading && (_pieChartData == null || !_pieChartData.Any()));
            builder.AddComponentParameter(7, "EmptyMessage", (string)Localizer["NoDataAvailable"]);
            builder.AddAttribute(8, "HeaderActions", (RenderFragment)RenderHeaderActions);
            builder.AddAttribute(25, "ChildContent", (RenderFragment)RenderContent);
            builder.CloseComponent();
            // The label script is written after the panel, at a sequence above every number the
            // content helpers use; RenderStatItem's last is 192.
            builder.AddMarkupContent(194, ChartLabelScript);
        }

        private void RenderHeaderActions(RenderTreeBuilder builder)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "calculation-toggle");
            // Every hand-written element carries CssScope as a valueless attribute; without it the
            // scoped stylesheet rules would not match that element.
            builder.AddAttribute(11, CssScope);
            // The first button switches calculations on and uses sequences 12–17. The second
            // switches them off and uses 19–24.
            RenderToggleButton(builder, 12, true, "ShowCalculations");
            builder.AddMarkupContent(18, " ");
            RenderToggleButton(builder, 19, false, "ShowAbsenceOnly");
            builder.CloseElement();
        }

        private void RenderToggleButton(RenderTreeBuilder builder, int sequence, bool showCalculations, string textKey)
        {
            builder.OpenElement(sequence, "button");
            // The button whose value matches the current _showCalculations is styled as active.
            builder.AddAttribute(sequence + 1, "class", "btn btn-sm " + (_showCalculations == showCalculations ? "btn-primary" : "btn-outline-secondary"));
            // Passing this as the receiver makes Blazor re-render the component after the click,
            // which shows or hides the secondary stats.
            builder.AddAttribute(sequence + 2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showCalculations = showCalculations));
            builder.AddAttribute(sequence + 3, "title", (string)Localizer[textKey]);
            builder.AddAttribute(sequence + 4, CssScope);
            builder.AddContent(sequence + 5, (string)Localizer[textKey]);
            builder.CloseElement();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "absence-distribution-layout");
            builder.AddAttribute(28, CssScope);

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "absence-distribution-chart");
            builder.AddAttribute(31, CssScope);
            // The legend list below sits in the same chart container as the chart itself. The
            // chart uses sequences 32–57 and the list starts at 68.
            RenderChart(builder);

            builder.OpenElement(68, "ul");
            builder.AddAttribute(69, "class", "absence-distribution-list");
            builder.AddAttribute(70, CssScope);
            // Renders one entry per slice, hidden ones included, so a hidden slice can be clicked
            // back on. Each entry reuses sequences 71–82.
            foreach (var item in _pieChartData)
            {
                RenderLegendItem(builder, item);
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "absence-distribution-stats");
            builder.AddAttribute(86, CssScope);

            builder.OpenElement(87, "div");
            // AbsenceClassification supplies the card's extra class based on the total absence
            // percentage.
            builder.AddAttribute(88, "class", "total-absence-card " + AbsenceClassification.GetBadgeClass(_absencePercent));
            builder.AddAttribute(89, CssScope);
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "total-absence-label");
            builder.AddAttribute(92, CssScope);
            builder.AddContent(93, (string)Localizer["TotalAbsence"]);
            builder.CloseElement();
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "total-absence-value");
            builder.AddAttribute(97, CssScope);
            // The 0.## format shows at most two decimals with no trailing zeros, so 22.5 reads as
            // 22.5%.
            builder.AddContent(98, _absencePercent.ToString("0.##"));
            builder.AddContent(99, "%");
            builder.CloseElement();
            builder.CloseElement();

            var siteSettings = State.SiteSettings;

            builder.OpenElement(101, "div");
            builder.AddAttribute(102, "class", "absence-type-row");
            builder.AddAttribute(103, CssScope);
            // A card appears only when its type is enabled in the website settings and its
            // percentage is above zero, the same conditions that decide its pie slice. Start
            // sequences 104, 118 and 132 are 14 apart because each card uses offsets 0–13.
            if (siteSettings.webSiteSettings.Absence_ShowLegal && _legalPercent > 0)
                RenderTypeCard(builder, 104, "legal", _legalPercent, siteSettings.absSettings.AbsenceColorLegal, siteSettings.languageSettings.LegalLabel);
            if (siteSettings.webSiteSettings.Absence_ShowIllegal && _illegalPercent > 0)
                RenderTypeCard(builder, 118, "illegal", _illegalPercent, siteSettings.absSettings.AbsenceColorIllegal, siteSettings.languageSettings.IllegalLabel);
            if (siteSettings.webSiteSettings.Absence_ShowLate && _latePercent > 0)
                RenderTypeCard(builder, 132, "late", _latePercent, siteSettings.absSettings.AbsenceColorLate, siteSettings.languageSettings.LateLabel);
            builder.CloseElement();

            // The derived minutes, days and late count appear only when the header toggle selects
            // calculations.
            if (_showCalculations)
            {
                builder.OpenElement(146, "div");
                builder.AddAttribute(147, "class", "secondary-stats");
                builder.AddAttribute(148, CssScope);
                // Raw absence minutes go to FormatAbsenceValue, and the label adds State's unit
                // label in parentheses. The three items start at 149, 166 and 180, and each uses
                // offsets 0–12.
                RenderStatItem(builder, 149, "bi-clock", State.FormatAbsenceValue(_totalAbsenceMinutes),
                    Localizer["AbsenceAmount"] + " (" + Localizer[State.GetAbsenceUnitLabel()] + ")");
                RenderStatItem(builder, 166, "bi-calendar-x", _daysAbsent, (string)Localizer["DaysAbsent"]);
                RenderStatItem(builder, 180, "bi-alarm", _lateCount, (string)Localizer["LateCount"]);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderChart(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikChart>(32);
            builder.AddComponentParameter(33, "RenderAs", RenderingMode.SVG);
            builder.AddAttribute(34, "ChildContent", (RenderFragment)(chart =>
            {
                chart.OpenComponent<ChartSettings>(35);
                // Supplies an empty NoDataTemplate, so the chart renders nothing of its own when
                // it has no data.
                chart.AddAttribute(36, "NoDataTemplate", (RenderFragment)(_ => { }));
                chart.CloseComponent();

                chart.OpenComponent<ChartSeriesItems>(38);
                chart.AddAttribute(39, "ChildContent", (RenderFragment)(seriesItems =>
                {
                    seriesItems.OpenComponent<ChartSeries>(40);
                    seriesItems.AddComponentParameter(41, "Type", ChartSeriesType.Pie);
                    // Reads the filtered list, so slices hidden in the legend are left out. The
                    // field parameters map to ChartDataPoint properties by name.
                    seriesItems.AddComponentParameter(42, "Data", PieChartData);
                    seriesItems.AddComponentParameter(43, "VisibleInLegendField", "IsVisible");
                    seriesItems.AddComponentParameter(44, "Field", "Value");
                    seriesItems.AddComponentParameter(45, "CategoryField", "Category");
                    seriesItems.AddComponentParameter(46, "ColorField", "Color");
                    seriesItems.AddAttribute(47, "ChildContent", (RenderFragment)(series =>
                    {
                        series.OpenComponent<ChartSeriesLabels>(48);
                        series.AddComponentParameter(49, "Visible", true);
                        // Names the global function defined by ChartLabelScript, so the labels
                        // depend on that script having run in the page.
                        series.AddComponentParameter(50, "Template", "myChartLabelTemplate");
                        series.CloseComponent();
                    }));
                    seriesItems.CloseComponent();
                }));
                chart.CloseComponent();

                chart.OpenComponent<ChartLegend>(52);
                // The built-in legend is hidden because the clickable list in RenderContent takes
                // its place.
                chart.AddComponentParameter(53, "Visible", false);
                chart.CloseComponent();

                chart.OpenComponent<ChartTooltip>(55);
                chart.AddComponentParameter(56, "Visible", true);
                chart.AddAttribute(57, "Template", (RenderFragment<ChartSeriesTooltipTemplateContext>)(context => tooltip =>
                {
                    // Only ChartDataPoint items produce a tooltip body. It shows the category in
                    // bold and the percentage with up to two decimals.
                    if (context.DataItem is ChartDataPoint point)
                    {
                        tooltip.OpenElement(58, "div");
                        tooltip.AddAttribute(59, "class", "dist-chart-tooltip");
                        tooltip.AddAttribute(60, CssScope);
                        tooltip.OpenElement(61, "strong");
                        tooltip.AddAttribute(62, CssScope);
                        tooltip.AddContent(63, point.Category);
                        tooltip.CloseElement();
                        tooltip.AddMarkupContent(64, "<br " + CssScope + "> ");
                        tooltip.AddContent(65, point.Value.ToString("0.##"));
                        tooltip.AddMarkupContent(66, "%");
                        tooltip.CloseElement();
                    }
                }));
                chart.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderLegendItem(RenderTreeBuilder builder, ChartDataPoint item)
        {
            builder.OpenElement(71, "li");
            builder.AddAttribute(72, "class", "absence-distribution-list-item");
            // Hidden slices are grayed out in the text. The swatch below also turns gray instead
            // of showing the slice color.
            builder.AddAttribute(73, "style", "color: " + (item.IsVisible ? "#000" : "#999"));
            builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleSliceVisibility(item)));
            builder.AddAttribute(75, CssScope);
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "style", "width: 15px; height: 15px; background-color: " + (item.IsVisible ? item.Color : "#999") + ";");
            builder.AddAttribute(78, CssScope);
            builder.CloseElement();
            builder.AddMarkupContent(79, " ");
            builder.OpenElement(80, "span");
            builder.AddAttribute(81, CssScope);
            builder.AddContent(82, item.Category);
            builder.CloseElement();
            builder.CloseElement();
        }

        private static void RenderTypeCard(RenderTreeBuilder builder, int sequence, string key, double percent, string color, string label)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "absence-type-card");
            // Passes the type color as a CSS custom property for the scoped stylesheet to use.
            builder.AddAttribute(sequence + 2, "style", "--type-color: " + color);
            builder.AddAttribute(sequence + 3, CssScope);
            // Keys each card by its type, so Blazor keeps every card matched to its type when
            // other cards appear or disappear.
            builder.SetKey(key);
            builder.OpenElement(sequence + 4, "div");
            builder.AddAttribute(sequence + 5, "class", "type-card-value");
            builder.AddAttribute(sequence + 6, CssScope);
            builder.AddContent(sequence + 7, percent.ToString("0.##"));
            builder.AddContent(sequence + 8, "%");
            builder.CloseElement();
            builder.OpenElement(sequence + 10, "div");
            builder.AddAttribute(sequence + 11, "class", "type-card-label");
            builder.AddAttribute(sequence + 12, CssScope);
            builder.AddContent(sequence + 13, label);
            builder.CloseElement();
            builder.CloseElement();
        }

        private static void RenderStatItem(RenderTreeBuilder builder, int sequence, string icon, object value, string label)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "secondary-stat-item");
            builder.AddAttribute(sequence + 2, CssScope);
            // The icon markup is built as a raw string, so the icon name and scope attribute go
            // straight into the HTML.
            builder.AddMarkupContent(sequence + 3, $"<i class=\"bi {icon} secondary-stat-icon\" {CssScope}></i> ");
            builder.OpenElement(sequence + 4, "span");
            builder.AddAttribute(sequence + 5, "class", "secondary-stat-value");
            builder.AddAttribute(sequence + 6, CssScope);
            // The value parameter is an object, so the same helper renders both the formatted
            // minutes string and the two integer counts.
            builder.AddContent(sequence + 7, value);
            builder.CloseElement();
            builder.AddMarkupContent(sequence + 8, " ");
            builder.OpenElement(sequence + 9, "span");
            builder.AddAttribute(sequence + 10, "class", "secondary-stat-label");
            builder.AddAttribute(sequence + 11, CssScope);
            builder.AddContent(sequence + 12, label);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
