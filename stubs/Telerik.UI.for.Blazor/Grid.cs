// Stand-in for Telerik UI for Blazor, written for ELDANOR (not Telerik's code): the grid as an HTML table with paging,
// sorting by header click, checkbox selection, row click, sort state and sum aggregates.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.DataSource;

namespace Telerik.Blazor.Components;

public class GridRowClickEventArgs : EventArgs { public object Item { get; set; } }

/// <summary>
/// Holds only the sort descriptors, unlike Telerik's GridState, which also carries paging,
/// filtering, grouping, selection and column state.
/// </summary>
public class GridState<TItem> { public ICollection<SortDescriptor> SortDescriptors { get; set; } = new List<SortDescriptor>(); }

public class GridStateEventArgs<TItem> : EventArgs { public GridState<TItem> GridState { get; set; } }

/// <summary>What the columns and settings see of their grid.</summary>
internal interface IGridHost
{
    bool Sortable { get; }
    string SortMark(string field);
    Task SortAsync(string field);
    bool IsSelected(object item);
    Task ToggleAsync(object item);
    bool AllSelected { get; }
    Task ToggleAllAsync();
    string AggregateText(string field);
    void AddAggregate(GridAggregate aggregate);
    GridPagerSettings PagerSettings { set; }
}

/// <summary>Which row the column components are asked to render: the header, a data row or the footer.</summary>
internal sealed class GridCell
{
    public const int Header = 0, Row = 1, Footer = 2;
    public IGridHost Grid;
    public int Kind;
    public object Item;
}

/// <summary>
/// The grid renders its column fragment (GridColumns or ChildContent) once per table row, cascading a
/// <see cref="GridCell"/>; each column then renders its own header cell, data cell or footer cell. So the columns
/// stay in markup order, also when some of them are shown conditionally.
/// </summary>
public class TelerikGrid<TItem> : TelerikComponentBase, IGridHost
{
    private readonly List<GridAggregate> _aggregates = new();
    private List<SortDescriptor> _sorts = new();
    private List<TItem> _selected = new();
    private List<TItem> _rows = new();
    private GridPagerSettings _pagerSettings;
    private int _page = 1;

    [Parameter] public IEnumerable<TItem> Data { get; set; }
    [Parameter] public bool Pageable { get; set; }
    [Parameter] public int PageSize { get; set; } = 10;
    [Parameter] public bool Sortable { get; set; }
    /// <summary>
    /// Groupable, Resizable, Navigable, ShowColumnMenu, AllowColumnReorder, FilterMode and
    /// ScrollMode are accepted but ignored in this stub. In Telerik they turn on grouping, column
    /// resizing, keyboard navigation, the column menu, column reordering, filtering and virtual
    /// scrolling.
    /// </summary>
    [Parameter] public bool Groupable { get; set; }
    [Parameter] public bool Resizable { get; set; }
    [Parameter] public bool Navigable { get; set; }
    [Parameter] public bool ShowColumnMenu { get; set; }
    [Parameter] public bool AllowColumnReorder { get; set; }
    [Parameter] public GridFilterMode FilterMode { get; set; }
    [Parameter] public GridScrollMode ScrollMode { get; set; }
    [Parameter] public string Height { get; set; }
    [Parameter] public decimal RowHeight { get; set; }
    [Parameter] public string Class { get; set; }
    /// <summary>
    /// SelectionMode is ignored here: rows are selected only through a checkbox column and a row
    /// click never selects. Telerik selects clicked rows in Multiple mode and allows no selection
    /// with None.
    /// </summary>
    [Parameter] public GridSelectionMode SelectionMode { get; set; }
    [Parameter] public IEnumerable<TItem> SelectedItems { get; set; }
    [Parameter] public EventCallback<IEnumerable<TItem>> SelectedItemsChanged { get; set; }
    [Parameter] public EventCallback<GridRowClickEventArgs> OnRowClick { get; set; }
    [Parameter] public EventCallback<GridStateEventArgs<TItem>> OnStateChanged { get; set; }
    [Parameter] public RenderFragment GridColumns { get; set; }
    [Parameter] public RenderFragment GridAggregates { get; set; }
    [Parameter] public RenderFragment GridSettings { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    GridPagerSettings IGridHost.PagerSettings { set { _pagerSettings = value; StateHasChanged(); } }

    public GridState<TItem> GetState() => new()
    {
        SortDescriptors = _sorts.Select(s => new SortDescriptor { Member = s.Member, SortDirection = s.SortDirection }).ToList()
    };

    /// <summary>
    /// Restores only the sort order and always goes back to page one. Telerik's SetStateAsync also
    /// applies the other state members, the page included.
    /// </summary>
    public Task SetStateAsync(GridState<TItem> state)
    {
        _sorts = state?.SortDescriptors?.Where(s => s != null).ToList() ?? new List<SortDescriptor>();
        _page = 1;
        return InvokeAsync(StateHasChanged);
    }

    protected override void OnParametersSet()
    {
        if (SelectedItems != null) _selected = SelectedItems.ToList();
    }

    private List<TItem> SortedRows()
    {
        IEnumerable<TItem> rows = Data ?? Enumerable.Empty<TItem>();
        IOrderedEnumerable<TItem> ordered = null;
        foreach (var sort in _sorts)
        {
            var member = sort.Member;
            Func<TItem, object> key = item => Util.Get(item, member);
            var descending = sort.SortDirection == ListSortDirection.Descending;
            ordered = ordered == null
                ? (descending ? rows.OrderByDescending(key, Util.Comparer) : rows.OrderBy(key, Util.Comparer))
                : (descending ? ordered.ThenByDescending(key, Util.Comparer) : ordered.ThenBy(key, Util.Comparer));
        }
        return (ordered ?? rows).ToList();
    }

    string IGridHost.SortMark(string field)
    {
        var sort = _sorts.FirstOrDefault(s => s.Member == field);
        return sort == null ? "" : sort.SortDirection == ListSortDirection.Ascending ? " ▲" : " ▼";
    }

    async Task IGridHost.SortAsync(string field)
    {
        var sort = _sorts.FirstOrDefault(s => s.Member == field);
        if (sort == null)
        {
            _sorts = new List<SortDescriptor> { new() { Member = field, SortDirection = ListSortDirection.Ascending } };
        }
        else if (sort.SortDirection == ListSortDirection.Ascending) sort.SortDirection = ListSortDirection.Descending;
        else _sorts.Remove(sort);
        _page = 1;
        StateHasChanged();
        // OnStateChanged fires only here, after a sort. Telerik also raises it for paging,
        // filtering and other state changes.
        await OnStateChanged.InvokeAsync(new GridStateEventArgs<TItem> { GridState = GetState() });
    }

    bool IGridHost.IsSelected(object item) => item is TItem t && _selected.Contains(t);

    bool IGridHost.AllSelected => _rows.Count > 0 && _rows.All(_selected.Contains);

    async Task IGridHost.ToggleAsync(object item)
    {
        if (item is TItem t && !_selected.Remove(t)) _selected.Add(t);
        await SelectionChanged();
    }

    async Task IGridHost.ToggleAllAsync()
    {
        _selected = ((IGridHost)this).AllSelected ? new List<TItem>() : _rows.ToList();
        await SelectionChanged();
    }

    private async Task SelectionChanged()
    {
        _selected = _selected.ToList();
        StateHasChanged();
        await SelectedItemsChanged.InvokeAsync(_selected);
    }

    string IGridHost.AggregateText(string field)
    {
        if (field == null || !_aggregates.Any(a => a.Field == field && a.Aggregate == GridAggregateType.Sum)) return null;
        // Telerik computes aggregates but shows them only through a column's FooterTemplate. This
        // stub writes the sum into the footer cell of the matching column by itself.
        return "Σ " + Util.Format(_rows.Sum(r => (decimal)Util.ToDouble(Util.Get(r, field))), null);
    }

    void IGridHost.AddAggregate(GridAggregate aggregate)
    {
        _aggregates.Add(aggregate);
        StateHasChanged();
    }

    private Task GoToPage(int page)
    {
        _page = page;
        StateHasChanged();
        return Task.CompletedTask;
    }

    private void Cells(RenderTreeBuilder b, int kind, object item)
    {
        Cascade(b, 0, new GridCell { Grid = this, Kind = kind, Item = item }, (RenderFragment)(c =>
        {
            c.AddContent(0, GridColumns);
            c.AddContent(1, ChildContent);
        }), false);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        _rows = SortedRows();
        var pageSize = Math.Max(1, PageSize);
        var pages = Math.Max(1, (_rows.Count + pageSize - 1) / pageSize);
        _page = Math.Clamp(_page, 1, pages);
        var shown = Pageable ? _rows.Skip((_page - 1) * pageSize).Take(pageSize) : _rows;

        Cascade<IGridHost>(b, 0, this, (RenderFragment)(c =>
        {
            c.AddContent(0, GridAggregates);
            c.AddContent(1, GridSettings);
        }));

        El(b, 10, "div", Css("k-grid", Class), Height == null ? null : $"max-height:{Height};overflow:auto");
        AddExtra(b, 13);
        El(b, 14, "table", "k-grid-table", "width:100%;border-collapse:collapse");
        b.OpenElement(17, "thead");
        b.OpenElement(18, "tr");
        Cells(b, GridCell.Header, null);
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(20, "tbody");
        if (_rows.Count == 0)
        {
            b.OpenElement(21, "tr");
            El(b, 22, "td", "k-grid-norecords");
            b.AddAttribute(24, "colspan", 100);
            b.AddContent(25, "No records available.");
            b.CloseElement();
            b.CloseElement();
        }
        foreach (var item in shown)
        {
            El(b, 30, "tr", _selected.Contains(item) ? "k-master-row k-selected" : "k-master-row", RowHeight > 0 ? "height:" + RowHeight.ToString("0.##", CultureInfo.InvariantCulture) + "px" : null);
            if (OnRowClick.HasDelegate)
            {
                b.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => OnRowClick.InvokeAsync(new GridRowClickEventArgs { Item = item })));
            }
            Cells(b, GridCell.Row, item);
            b.CloseElement();
        }
        b.CloseElement();
        if (_aggregates.Count > 0)
        {
            b.OpenElement(40, "tfoot");
            El(b, 41, "tr", "k-footer-template");
            Cells(b, GridCell.Footer, null);
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
        if (Pageable) Util.Pager(b, this, _rows.Count, pageSize, _page, GoToPage, _pagerSettings?.InputType == PagerInputType.Input);
        b.CloseElement();
    }
}

/// <summary>A column: its Title in the header, its Field value (or Template with the row item) in each row.</summary>
public class GridColumn : TelerikComponentBase
{
    [CascadingParameter] internal GridCell Cell { get; set; }
    [Parameter] public string Field { get; set; }
    [Parameter] public string Title { get; set; }
    [Parameter] public string Width { get; set; }
    [Parameter] public string HeaderClass { get; set; }
    [Parameter] public ColumnTextAlign? TextAlign { get; set; }
    [Parameter] public bool? Visible { get; set; }
    [Parameter] public bool Filterable { get; set; } = true;
    [Parameter] public bool Sortable { get; set; } = true;
    [Parameter] public RenderFragment<object> Template { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (Cell == null || Visible == false) return;
        var align = TextAlign == null ? null : "text-align:" + TextAlign.ToString().ToLowerInvariant();
        if (Cell.Kind == GridCell.Header)
        {
            var sortable = Cell.Grid.Sortable && Sortable && !string.IsNullOrEmpty(Field);
            El(b, 0, "th", Css("k-header", sortable ? "k-sortable" : null, HeaderClass), Css(WidthStyle(Width), align, sortable ? "cursor:pointer" : null));
            if (sortable) b.AddAttribute(3, "onclick", EventCallback.Factory.Create(this, () => Cell.Grid.SortAsync(Field)));
            b.AddContent(4, (Title ?? Field) + (sortable ? Cell.Grid.SortMark(Field) : ""));
            b.CloseElement();
            return;
        }
        b.OpenElement(10, "td");
        b.AddAttribute(11, "style", align);
        if (Cell.Kind == GridCell.Footer) b.AddContent(12, Cell.Grid.AggregateText(Field));
        else if (Template != null) b.AddContent(13, Template(Cell.Item));
        else b.AddContent(14, Util.Format(Util.Get(Cell.Item, Field), null));
        b.CloseElement();
    }
}

/// <summary>A column of selection checkboxes (with a select-all box in the header when SelectAll).</summary>
public class GridCheckboxColumn : TelerikComponentBase
{
    [CascadingParameter] internal GridCell Cell { get; set; }
    [Parameter] public bool SelectAll { get; set; }
    [Parameter] public string Width { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (Cell == null) return;
        var header = Cell.Kind == GridCell.Header;
        b.OpenElement(0, header ? "th" : "td");
        b.AddAttribute(1, "style", WidthStyle(Width));
        if (Cell.Kind == GridCell.Row || (header && SelectAll))
        {
            var item = Cell.Item;
            b.OpenElement(2, "input");
            b.AddAttribute(3, "type", "checkbox");
            b.AddAttribute(4, "class", "k-checkbox");
            b.AddAttribute(5, "aria-label", header ? "Select all rows" : "Select row");
            b.AddAttribute(6, "checked", header ? Cell.Grid.AllSelected : Cell.Grid.IsSelected(item));
            b.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                () => header ? Cell.Grid.ToggleAllAsync() : Cell.Grid.ToggleAsync(item)));
            b.AddEventStopPropagationAttribute(8, "onclick", true);
            b.CloseElement();
        }
        b.CloseElement();
    }
}

/// <summary>Asks the grid to sum a field; the sum shows in the footer under the column of that field.</summary>
public class GridAggregate : TelerikComponentBase
{
    [CascadingParameter] internal IGridHost Grid { get; set; }
    [Parameter] public string Field { get; set; }
    [Parameter] public GridAggregateType Aggregate { get; set; }

    protected override void OnInitialized() => Grid?.AddAggregate(this);
}

/// <summary>Pager options: InputType Input shows a page-number box instead of page buttons.</summary>
public class GridPagerSettings : TelerikComponentBase
{
    [CascadingParameter] internal IGridHost Grid { get; set; }
    [Parameter] public PagerInputType InputType { get; set; }
    [Parameter] public bool Responsive { get; set; }

    protected override void OnInitialized()
    {
        if (Grid != null) Grid.PagerSettings = this;
    }
}
