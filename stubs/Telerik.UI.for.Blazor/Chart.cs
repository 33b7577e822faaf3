// Stand-in for Telerik UI for Blazor, written for ELDANOR (not Telerik's code): charts rendered as a plain table of each
// series' values by category (with a small bar per value), a clickable legend, series tooltips, and the arc gauge as SVG.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

internal interface IChartHost
{
    List<ChartPartBase> Parts { get; }
    void Refresh();
}

/// <summary>
/// A configuration child of a chart or gauge. It registers with its host and asks the host to render again when its
/// parameters change (the host renders its table from the registered parts). Parts with children render them.
/// </summary>
public abstract class ChartPartBase : TelerikComponentBase, IDisposable
{
    private string _signature;

    [CascadingParameter] internal IChartHost Host { get; set; }

    private protected virtual RenderFragment Content => null;

    private protected virtual string Signature() => "";

    protected override void OnInitialized() => Host?.Parts.Add(this);

    protected override void OnParametersSet()
    {
        var signature = Signature();
        if (signature != _signature)
        {
            _signature = signature;
            Host?.Refresh();
        }
    }

    public void Dispose()
    {
        if (Host?.Parts.Remove(this) == true) Host.Refresh();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddContent(0, Content);
}

public abstract class ChartContainerBase : ChartPartBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }
    private protected override RenderFragment Content => ChildContent;
}

public class ChartLegendItemClickEventArgs : EventArgs { public int SeriesIndex { get; set; } }

public class ChartSeriesTooltipTemplateContext { public object DataItem { get; set; } }

public class TelerikChart : TelerikComponentBase, IChartHost
{
    private ChartSeries _hoverSeries;
    private object _hoverItem;

    /// <summary>
    /// Height becomes a max-height with scrolling in this stub, where Telerik uses it as the drawn
    /// height of the chart.
    /// </summary>
    [Parameter] public string Height { get; set; }
    /// <summary>
    /// RenderAs is never read; Telerik uses it to choose SVG or Canvas rendering, while this stub
    /// always renders HTML table markup.
    /// </summary>
    [Parameter] public RenderingMode RenderAs { get; set; }
    [Parameter] public EventCallback<ChartLegendItemClickEventArgs> OnLegendItemClick { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    List<ChartPartBase> IChartHost.Parts { get; } = new();
    void IChartHost.Refresh() => StateHasChanged();

    private IEnumerable<T> Parts<T>() => ((IChartHost)this).Parts.OfType<T>();

    private static string Swatch(string color) =>
        $"<span class=\"k-chart-swatch\" style=\"display:inline-block;width:10px;height:10px;margin-right:4px;background:{color ?? "#6c757d"}\"></span>";

    private void Hover(ChartSeries series, object item)
    {
        _hoverSeries = series;
        _hoverItem = item;
    }

    private void Cell(RenderTreeBuilder b, ChartSeries series, (object Cat, object Val, object Item)? point, double max, string format)
    {
        var color = series.Type == ChartSeriesType.Pie && point != null ? series.ColorOf(point.Value.Item) : series.Color;
        b.OpenElement(0, "td");
        if (point != null || series.MissingValues == ChartSeriesMissingValues.Zero)
        {
            var value = point?.Val ?? 0;
            var width = max <= 0 ? 0 : Math.Clamp(80 * Util.ToDouble(value) / max, 0, 80);
            b.AddAttribute(1, "style", "white-space:nowrap");
            if (point != null)
            {
                var item = point.Value.Item;
                b.AddAttribute(2, "onmouseover", EventCallback.Factory.Create(this, () => Hover(series, item)));
            }
            b.AddMarkupContent(3, $"<span class=\"k-chart-bar\" style=\"display:inline-block;height:.6em;margin-right:4px;width:{width.ToString("0.#", CultureInfo.InvariantCulture)}px;background:{color ?? "#6c757d"}\"></span>");
            b.AddContent(4, Util.Format(value, format));
        }
        b.CloseElement();
    }

    private void Legend(RenderTreeBuilder b, string color, string name, int seriesIndex, bool shown)
    {
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "class", "k-chart-legend-item");
        b.AddAttribute(3, "style", "background:none;border:none;cursor:pointer;opacity:" + (shown ? "1" : ".45"));
        b.AddAttribute(4, "onclick", EventCallback.Factory.Create(this,
            () => OnLegendItemClick.InvokeAsync(new ChartLegendItemClickEventArgs { SeriesIndex = seriesIndex })));
        b.AddMarkupContent(5, Swatch(color));
        b.AddContent(6, name);
        b.CloseElement();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        Cascade<IChartHost>(b, 0, this, ChildContent);

        var series = Parts<ChartSeries>().ToList();
        var shown = series.Where(s => s.Visible != false).ToList();
        var valueFormat = Parts<ChartValueAxisLabels>().LastOrDefault()?.Format;
        var categoryFormat = Parts<ChartCategoryAxisLabels>().LastOrDefault()?.Format ?? Parts<ChartCategoryAxisItem>().LastOrDefault()?.LabelsDateFormat;
        var legend = Parts<ChartLegend>().LastOrDefault();

        El(b, 10, "div", "k-chart", Height == null ? null : $"max-height:{Height};overflow:auto");
        b.AddAttribute(13, "role", "figure");
        AddExtra(b, 14);
        if (series.All(s => s.Points.Count == 0))
        {
            El(b, 15, "div", "k-chart-no-data");
            var noData = Parts<ChartSettings>().LastOrDefault()?.NoDataTemplate;
            if (noData != null) b.AddContent(18, noData);
            else b.AddContent(19, "No data");
            b.CloseElement();
        }
        else if (shown.Count > 0)
        {
            // One row per category (in order of appearance, or by date on a date axis), one column per shown series.
            var categories = new List<object>();
            var seen = new HashSet<object>();
            foreach (var point in shown.SelectMany(s => s.Points).Where(p => p.Cat != null && seen.Add(p.Cat))) categories.Add(point.Cat);
            if (Parts<ChartCategoryAxis>().Any(a => a.Type == ChartCategoryAxisType.Date)) categories.Sort(Util.Compare);
            var max = Parts<ChartValueAxis>().LastOrDefault()?.Max
                ?? shown.SelectMany(s => s.Points).Select(p => Math.Abs(Util.ToDouble(p.Val))).DefaultIfEmpty(0).Max();
            var lookups = shown.Select(s => s.Points.Where(p => p.Cat != null).GroupBy(p => p.Cat).ToDictionary(g => g.Key, g => g.First())).ToList();
            El(b, 20, "table", "k-chart-table", "border-collapse:collapse");
            b.OpenElement(23, "thead");
            b.OpenElement(24, "tr");
            b.OpenElement(25, "th");
            b.CloseElement();
            foreach (var s in shown)
            {
                El(b, 26, "th", null, $"border-bottom:3px solid {s.Color ?? "#6c757d"}");
                b.AddContent(29, s.Name);
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
            b.OpenElement(30, "tbody");
            foreach (var category in categories)
            {
                b.OpenElement(31, "tr");
                El(b, 32, "th", null, "text-align:left;font-weight:normal;white-space:nowrap");
                b.AddContent(35, Util.Format(category, categoryFormat));
                b.CloseElement();
                for (var i = 0; i < shown.Count; i++)
                {
                    (object, object, object)? point = lookups[i].TryGetValue(category, out var p) ? p : null;
                    Cell(b, shown[i], point, max, valueFormat);
                }
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
        }

        if (legend?.Visible != false && series.Count > 0)
        {
            El(b, 50, "div", "k-chart-legend", "display:flex;flex-wrap:wrap;gap:8px");
            for (var i = 0; i < series.Count; i++)
            {
                var s = series[i];
                if (s.Type != ChartSeriesType.Pie)
                {
                    Legend(b, s.Color, s.Name, i, s.Visible != false);
                    continue;
                }
                foreach (var point in s.Points.Where(p => s.VisibleInLegendField == null || Util.Get(p.Item, s.VisibleInLegendField) is not false))
                {
                    Legend(b, s.ColorOf(point.Item), Util.Format(point.Cat, categoryFormat), i, true);
                }
            }
            b.CloseElement();
        }

        var template = _hoverSeries == null || !series.Contains(_hoverSeries) ? null
            : Parts<ChartSeriesTooltip>().FirstOrDefault(t => t.Series == _hoverSeries && t.Visible != false)?.Template
              ?? Parts<ChartTooltip>().LastOrDefault(t => t.Visible != false)?.Template;
        if (template != null)
        {
            El(b, 60, "div", "k-chart-tooltip");
            b.AddAttribute(62, "role", "tooltip");
            b.AddContent(63, template(new ChartSeriesTooltipTemplateContext { DataItem = _hoverItem }));
            b.CloseElement();
        }
        b.CloseElement();
    }
}

public class ChartSeriesItems : ChartContainerBase { }
public class ChartCategoryAxes : ChartContainerBase { }
public class ChartValueAxes : ChartContainerBase { }
public class ChartValueAxisPlotBands : ChartContainerBase { }
public class ArcGaugeScales : ChartContainerBase { }
public class ArcGaugePointers : ChartContainerBase { }

/// <summary>A series: its points are (category, value, item) read from Data through CategoryField and Field.</summary>
public class ChartSeries : ChartContainerBase
{
    internal List<(object Cat, object Val, object Item)> Points { get; private set; } = new();

    [Parameter] public ChartSeriesType? Type { get; set; }
    [Parameter] public string Name { get; set; }
    [Parameter] public IEnumerable<object> Data { get; set; }
    [Parameter] public string Field { get; set; }
    [Parameter] public string CategoryField { get; set; }
    [Parameter] public string Color { get; set; }
    [Parameter] public string ColorField { get; set; }
    [Parameter] public string VisibleInLegendField { get; set; }
    [Parameter] public bool? Visible { get; set; }
    /// <summary>
    /// DashType is never read in this stub, though Telerik draws line series with it.
    /// </summary>
    [Parameter] public DashType? DashType { get; set; }
    [Parameter] public ChartSeriesMissingValues? MissingValues { get; set; }

    internal string ColorOf(object item) => (ColorField == null ? null : Util.Get(item, ColorField)?.ToString()) ?? Color;

    private protected override RenderFragment Content => b =>
    {
        Cascade(b, 0, this, ChildContent);
    };

    private protected override string Signature()
    {
        Points = (Data ?? Enumerable.Empty<object>())
            .Select((item, i) => (CategoryField == null ? i + 1 : Util.Get(item, CategoryField), Util.Get(item, Field), item))
            .ToList();
        return string.Join("|", new object[] { Type, Name, Color, Visible, MissingValues, ColorField, VisibleInLegendField }
            .Concat(Points.Select(p => (object)$"{p.Cat}={p.Val}={(ColorField == null ? null : ColorOf(p.Item))}")));
    }
}

/// <summary>
/// Neither this part nor ChartSeriesLabels below is read by the chart in this stub, so no markers
/// or point labels are drawn, unlike Telerik.
/// </summary>
public class ChartSeriesMarkers : ChartPartBase { [Parameter] public bool? Visible { get; set; } }

public class ChartSeriesLabels : ChartPartBase { [Parameter] public bool? Visible { get; set; } [Parameter] public string Template { get; set; } }

/// <summary>The tooltip of one series: its Template shows the hovered value's data item.</summary>
public class ChartSeriesTooltip : ChartPartBase
{
    [CascadingParameter] internal ChartSeries Series { get; set; }
    [Parameter] public bool? Visible { get; set; }
    [Parameter] public RenderFragment<ChartSeriesTooltipTemplateContext> Template { get; set; }
}

/// <summary>The tooltip of the whole chart, used for series without their own.</summary>
public class ChartTooltip : ChartPartBase
{
    [Parameter] public bool? Visible { get; set; }
    [Parameter] public RenderFragment<ChartSeriesTooltipTemplateContext> Template { get; set; }
}

public class ChartLegend : ChartContainerBase
{
    [Parameter] public bool? Visible { get; set; }
    /// <summary>
    /// Position only feeds the signature here: the legend always follows the table, not placed at
    /// the given side as in Telerik.
    /// </summary>
    [Parameter] public ChartLegendPosition? Position { get; set; }
    private protected override string Signature() => Visible + "|" + Position;
}

public class ChartLegendLabels : ChartPartBase { [Parameter] public string Color { get; set; } [Parameter] public string Font { get; set; } }

/// <summary>A category axis; Type Date sorts the categories as dates.</summary>
public class ChartCategoryAxis : ChartContainerBase
{
    [Parameter] public ChartCategoryAxisType? Type { get; set; }
    [Parameter] public ChartCategoryAxisBaseUnit? BaseUnit { get; set; }
    private protected override string Signature() => Type + "|" + BaseUnit;
}

/// <summary>An item of a category axis; LabelsDateFormat is used for the category texts like the labels' Format.</summary>
public class ChartCategoryAxisItem : ChartPartBase
{
    [Parameter] public ChartCategoryAxisItemType? Type { get; set; }
    [Parameter] public ChartAxisBaseUnit? BaseUnit { get; set; }
    [Parameter] public string LabelsDateFormat { get; set; }
    private protected override string Signature() => LabelsDateFormat;
}

/// <summary>Format is used for the category texts ("dd/MM/yy", "{0:dd-MMM}", "Week {0}").</summary>
public class ChartCategoryAxisLabels : ChartContainerBase
{
    [Parameter] public string Format { get; set; }
    /// <summary>
    /// Step, Color and Font are never read here; in Telerik, Step shows only every n-th category
    /// label.
    /// </summary>
    [Parameter] public int? Step { get; set; }
    [Parameter] public string Color { get; set; }
    [Parameter] public string Font { get; set; }
    private protected override string Signature() => Format;
}

public class ChartCategoryAxisLabelsRotation : ChartPartBase { [Parameter] public double? Angle { get; set; } }

/// <summary>
/// Grid line and tick settings are never read in this stub, because the table has no plotted axes
/// to draw them on.
/// </summary>
public class ChartCategoryAxisMajorGridLines : ChartPartBase
{
    [Parameter] public string Color { get; set; }
    [Parameter] public double? Width { get; set; }
    [Parameter] public DashType? DashType { get; set; }
}

public class ChartCategoryAxisMinorGridLines : ChartPartBase { [Parameter] public bool? Visible { get; set; } }

public class ChartCategoryAxisMajorTicks : ChartPartBase { [Parameter] public bool? Visible { get; set; } }

/// <summary>A value axis; Max (when given) is the full length of the value bars.</summary>
public class ChartValueAxis : ChartContainerBase
{
    /// <summary>
    /// Min and MajorUnit are not used for drawing here: bars always start at zero and only Max
    /// scales them, whereas Telerik starts the axis at Min and spaces its grid lines by MajorUnit.
    /// </summary>
    [Parameter] public double? Min { get; set; }
    [Parameter] public double? Max { get; set; }
    [Parameter] public double? MajorUnit { get; set; }
    private protected override string Signature() => Min + "|" + Max;
}

public class ChartValueAxisItem : ChartPartBase { [Parameter] public double? MajorUnit { get; set; } }

/// <summary>Format is used for the value texts ("{0}%").</summary>
public class ChartValueAxisLabels : ChartPartBase
{
    [Parameter] public string Format { get; set; }
    [Parameter] public string Color { get; set; }
    [Parameter] public string Font { get; set; }
    private protected override string Signature() => Format;
}

public class ChartValueAxisMajorGridLines : ChartPartBase
{
    [Parameter] public string Color { get; set; }
    [Parameter] public double? Width { get; set; }
    [Parameter] public DashType? DashType { get; set; }
}

public class ChartValueAxisMinorGridLines : ChartPartBase { [Parameter] public bool? Visible { get; set; } }

public class ChartValueAxisMajorTicks : ChartPartBase { [Parameter] public bool? Visible { get; set; } }

/// <summary>
/// Plot bands are never drawn in this stub; Telerik shades the value range from From to To in
/// Color.
/// </summary>
public class ChartValueAxisPlotBand : ChartPartBase
{
    [Parameter] public double? From { get; set; }
    [Parameter] public double? To { get; set; }
    [Parameter] public string Color { get; set; }
    [Parameter] public double? Opacity { get; set; }
}

/// <summary>NoDataTemplate shows when no series has data.</summary>
public class ChartSettings : ChartPartBase { [Parameter] public RenderFragment NoDataTemplate { get; set; } }

/// <summary>An arc (SVG) from the scale's StartAngle to EndAngle, filled up to the pointer's Value.</summary>
public class TelerikArcGauge : TelerikComponentBase, IChartHost
{
    [Parameter] public string Width { get; set; }
    [Parameter] public string Height { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    List<ChartPartBase> IChartHost.Parts { get; } = new();
    void IChartHost.Refresh() => StateHasChanged();

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        Cascade<IChartHost>(b, 0, this, ChildContent);

        var parts = ((IChartHost)this).Parts;
        var scale = parts.OfType<ArcGaugeScale>().FirstOrDefault();
        var pointer = parts.OfType<ArcGaugePointer>().FirstOrDefault();
        var labels = parts.OfType<ArcGaugeScaleLabels>().FirstOrDefault()?.Visible != false;
        double min = scale?.Min ?? 0, max = scale?.Max ?? 100, start = scale?.StartAngle ?? 0, end = scale?.EndAngle ?? 180;
        var value = pointer?.Value ?? min;
        var fraction = max > min ? Math.Clamp((value - min) / (max - min), 0, 1) : 0;
        var circumference = 2 * Math.PI * 40;
        var arc = Math.Clamp(end - start, 0, 360) / 360 * circumference;
        string N(double d) => d.ToString("0.##", CultureInfo.InvariantCulture);
        var circle = $"<circle cx=\"50\" cy=\"50\" r=\"40\" fill=\"none\" stroke-width=\"10\" transform=\"rotate({N(-end)} 50 50)\" ";
        var svg = $"<svg viewBox=\"0 0 100 100\" width=\"100%\" height=\"100%\" role=\"meter\" aria-valuemin=\"{N(min)}\" aria-valuemax=\"{N(max)}\" aria-valuenow=\"{N(value)}\">"
            + circle + $"stroke=\"#e9ecef\" stroke-dasharray=\"{N(arc)} {N(circumference)}\"/>"
            + circle + $"stroke=\"{pointer?.Color ?? "#0d6efd"}\" stroke-dasharray=\"{N(arc * fraction)} {N(circumference)}\"/>"
            + (labels ? $"<text x=\"22\" y=\"92\" font-size=\"8\" text-anchor=\"middle\">{N(min)}</text><text x=\"78\" y=\"92\" font-size=\"8\" text-anchor=\"middle\">{N(max)}</text>" : "")
            + "</svg>";
        El(b, 10, "div", "k-gauge k-arcgauge", Css(WidthStyle(Width), Height == null ? null : "height:" + Height));
        AddExtra(b, 13);
        b.AddMarkupContent(14, svg);
        b.CloseElement();
    }
}

public class ArcGaugeScale : ChartContainerBase
{
    [Parameter] public double? Min { get; set; }
    [Parameter] public double? Max { get; set; }
    [Parameter] public double? StartAngle { get; set; }
    [Parameter] public double? EndAngle { get; set; }
    private protected override string Signature() => $"{Min}|{Max}|{StartAngle}|{EndAngle}";
}

public class ArcGaugeScaleLabels : ChartPartBase
{
    [Parameter] public bool? Visible { get; set; }
    private protected override string Signature() => Visible?.ToString();
}

public class ArcGaugePointer : ChartPartBase
{
    [Parameter] public double? Value { get; set; }
    [Parameter] public string Color { get; set; }
    private protected override string Signature() => Value + "|" + Color;
}
