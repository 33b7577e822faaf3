// Stand-in for Telerik UI for Blazor, written for ELDANOR (not Telerik's code): inputs as plain HTML inputs with two-way
// binding (Value/ValueChanged), plus the pager, tab strip, form and editor that the apps use.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

/// <summary>Common part of the value inputs: Value two-way through ValueChanged, Enabled, Id, Class, Width.</summary>
public abstract class TelerikInputBase<TValue> : TelerikComponentBase
{
    [Parameter] public TValue Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public string Id { get; set; }
    [Parameter] public string Class { get; set; }
    [Parameter] public string Width { get; set; }

    private protected async Task SetValue(TValue value)
    {
        Value = value;
        await ValueChanged.InvokeAsync(value);
        await Changed(value);
    }

    private protected virtual Task Changed(TValue value) => Task.CompletedTask;

    /// <summary>Text value and its oninput handler (text inputs) or checked state and its onchange handler (check boxes).</summary>
    private protected void Bind(RenderTreeBuilder b, bool check)
    {
        if (check) b.AddAttribute(20, "checked", Value is true);
        else b.AddAttribute(20, "value", Value);
        b.AddAttribute(21, check ? "onchange" : "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => SetValue(check ? To<TValue>(e.Value is true) : To<TValue>(e.Value?.ToString()))));
    }

    /// <summary>Opens an element with id, class, width style, disabled and the caller's extra attributes.</summary>
    private protected void Open(RenderTreeBuilder b, string element, string css, string style = null)
    {
        b.OpenElement(0, element);
        b.AddAttribute(1, "id", Id);
        b.AddAttribute(2, "class", Css(css, Class));
        b.AddAttribute(3, "style", string.Join(";", new[] { WidthStyle(Width), style }.Where(p => !string.IsNullOrEmpty(p))));
        b.AddAttribute(4, "disabled", !Enabled);
        AddExtra(b, 5);
    }
}

public class TelerikTextBox : TelerikInputBase<string>
{
    [Parameter] public Expression<Func<string>> ValueExpression { get; set; }
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public int? MaxLength { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        Open(b, "input", "k-input k-textbox");
        b.AddAttribute(10, "type", "text");
        b.AddAttribute(11, "placeholder", Placeholder);
        b.AddAttribute(12, "maxlength", MaxLength);
        Bind(b, false);
        b.CloseElement();
    }
}

public class TelerikTextArea : TelerikInputBase<string>
{
    private ElementReference _element;

    [Parameter] public Expression<Func<string>> ValueExpression { get; set; }
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public int? Rows { get; set; }
    [Parameter] public int? MaxLength { get; set; }
    [Parameter] public TextAreaResizeMode ResizeMode { get; set; }

    public ValueTask FocusAsync() => _element.FocusAsync();

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        Open(b, "textarea", "k-input k-textarea", ResizeMode == TextAreaResizeMode.Vertical ? "resize:vertical" : "resize:none");
        b.AddAttribute(10, "placeholder", Placeholder);
        b.AddAttribute(11, "rows", Rows);
        b.AddAttribute(12, "maxlength", MaxLength);
        Bind(b, false);
        b.AddElementReferenceCapture(25, r => _element = r);
        b.CloseElement();
    }
}

/// <summary>Rich-text editor stand-in: the HTML source in a textarea.</summary>
public class TelerikEditor : TelerikInputBase<string>
{
    /// <summary>
    /// EditMode and Tools are ignored. Telerik renders a toolbar of the given tools over a
    /// rich-text editing area, while this stub only edits the HTML source.
    /// </summary>
    [Parameter] public EditorEditMode EditMode { get; set; }
    [Parameter] public ICollection<IEditorTool> Tools { get; set; }
    [Parameter] public string Height { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        Open(b, "textarea", "k-editor", Height == null ? null : "min-height:8em;height:" + Height);
        Bind(b, false);
        b.CloseElement();
    }
}

public interface IEditorTool { }

public class TelerikCheckBox<TValue> : TelerikInputBase<TValue>
{
    [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        Open(b, "input", "k-checkbox");
        b.AddAttribute(10, "type", "checkbox");
        Bind(b, true);
        b.CloseElement();
    }
}

public class TelerikSwitch<TValue> : TelerikInputBase<TValue>
{
    [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
    [Parameter] public string OnLabel { get; set; }
    [Parameter] public string OffLabel { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        El(b, 0, "label", Css("k-switch", Value is true ? "k-switch-on" : "k-switch-off"), "display:inline-flex;gap:6px;align-items:center");
        Open(b, "input", null);
        b.AddAttribute(10, "type", "checkbox");
        b.AddAttribute(11, "role", "switch");
        Bind(b, true);
        b.CloseElement();
        El(b, 30, "span", "k-switch-label");
        b.AddContent(33, Value is true ? OnLabel : OffLabel);
        b.CloseElement();
        b.CloseElement();
    }
}

/// <summary>A number input; the value is kept between Min and Max when they are given.</summary>
public class TelerikNumericTextBox<TValue> : TelerikInputBase<TValue>
{
    private bool _hasMin, _hasMax;

    [Parameter] public TValue Min { get; set; }
    [Parameter] public TValue Max { get; set; }
    [Parameter] public TValue Step { get; set; }
    /// <summary>
    /// Format only fills the tooltip here. Telerik shows the value in this format inside the input
    /// while the input is not focused.
    /// </summary>
    [Parameter] public string Format { get; set; }

    public override Task SetParametersAsync(ParameterView parameters)
    {
        _hasMin |= parameters.TryGetValue<object>(nameof(Min), out var min) && min != null;
        _hasMax |= parameters.TryGetValue<object>(nameof(Max), out var max) && max != null;
        return base.SetParametersAsync(parameters);
    }

    private Task Parse(object text)
    {
        if (!double.TryParse(text?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) return SetValue(default);
        if (_hasMin && Min != null) number = Math.Max(number, Util.ToDouble(Min));
        if (_hasMax && Max != null) number = Math.Min(number, Util.ToDouble(Max));
        var target = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
        return SetValue(To<TValue>(target == typeof(double) ? number : Math.Round(number, target == typeof(decimal) ? 6 : 0)));
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        Open(b, "input", "k-input k-numerictextbox");
        b.AddAttribute(10, "type", "number");
        b.AddAttribute(11, "min", _hasMin ? Convert.ToString(Min, CultureInfo.InvariantCulture) : null);
        b.AddAttribute(12, "max", _hasMax ? Convert.ToString(Max, CultureInfo.InvariantCulture) : null);
        b.AddAttribute(13, "step", Step == null || Util.ToDouble(Step) == 0 ? "any" : Convert.ToString(Step, CultureInfo.InvariantCulture));
        b.AddAttribute(14, "title", Value == null || Format == null ? null : Util.Format(Value, Format));
        b.AddAttribute(15, "value", Convert.ToString(Value, CultureInfo.InvariantCulture));
        b.AddAttribute(16, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Parse(e.Value)));
        b.CloseElement();
    }
}

/// <summary>A date input for DateTime or DateTime? values.</summary>
public class TelerikDatePicker<TValue> : TelerikInputBase<TValue>
{
    /// <summary>
    /// Format is used only for the tooltip. Telerik shows the date in the input in this format,
    /// while here the browser's date input uses its own display.
    /// </summary>
    [Parameter] public string Format { get; set; }
    [Parameter] public string Placeholder { get; set; }

    private Task Parse(object text)
    {
        if (DateTime.TryParseExact(text?.ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
        {
            return SetValue((TValue)(object)date);
        }
        return default(TValue) == null ? SetValue(default) : Task.CompletedTask;
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var date = Value is DateTime d ? d : (DateTime?)null;
        Open(b, "input", "k-input k-datepicker");
        b.AddAttribute(10, "type", "date");
        b.AddAttribute(11, "placeholder", Placeholder);
        b.AddAttribute(12, "title", date == null ? Placeholder : Util.Format(date, Format));
        b.AddAttribute(13, "value", date?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        b.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Parse(e.Value)));
        b.CloseElement();
    }
}

/// <summary>Shared item handling of the list inputs: TextField/ValueField (defaults "Text"/"Value") and Data.</summary>
public abstract class TelerikListBase<TItem, TValue, TBound> : TelerikInputBase<TBound>
{
    [Parameter] public IEnumerable<TItem> Data { get; set; }
    [Parameter] public string TextField { get; set; }
    [Parameter] public string ValueField { get; set; }

    private protected List<TItem> Items => Data?.ToList() ?? new List<TItem>();

    private protected string TextOf(TItem item)
    {
        var field = TextField ?? (Util.Has(item, "Text") ? "Text" : null);
        return (field == null ? item : Util.Get(item, field))?.ToString() ?? "";
    }

    private protected TValue ValueOf(TItem item)
    {
        if (ValueField == null && item is TValue same) return same;
        return To<TValue>(Util.Get(item, ValueField ?? "Value"));
    }
}

/// <summary>A select; each option shows ItemTemplate (the selected one ValueTemplate) or the TextField text.</summary>
public class TelerikDropDownList<TItem, TValue> : TelerikListBase<TItem, TValue, TValue>
{
    [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
    [Parameter] public string AriaLabel { get; set; }
    [Parameter] public string DefaultText { get; set; }
    [Parameter] public EventCallback<object> OnChange { get; set; }
    [Parameter] public RenderFragment<TItem> ItemTemplate { get; set; }
    [Parameter] public RenderFragment<TItem> ValueTemplate { get; set; }

    private protected override Task Changed(TValue value) => OnChange.InvokeAsync(value);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var items = Items;
        var selected = items.FindIndex(i => Equals(ValueOf(i), Value));
        Open(b, "select", "k-dropdownlist k-picker");
        b.AddAttribute(10, "aria-label", AriaLabel);
        b.AddAttribute(11, "value", selected.ToString(CultureInfo.InvariantCulture));
        b.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            int.TryParse(e.Value?.ToString(), out var i) && i >= 0 && i < items.Count ? SetValue(ValueOf(items[i])) : Task.CompletedTask));
        if (selected < 0 || DefaultText != null)
        {
            b.OpenElement(13, "option");
            b.AddAttribute(14, "value", "-1");
            b.AddContent(15, DefaultText);
            b.CloseElement();
        }
        for (var i = 0; i < items.Count; i++)
        {
            var template = i == selected && ValueTemplate != null ? ValueTemplate : ItemTemplate;
            b.OpenElement(20, "option");
            b.AddAttribute(21, "value", i.ToString(CultureInfo.InvariantCulture));
            if (template != null) b.AddContent(22, template(items[i]));
            else b.AddContent(23, TextOf(items[i]));
            b.CloseElement();
        }
        b.CloseElement();
    }
}

/// <summary>A text input with a datalist of the items; the typed or picked text selects the matching item.</summary>
public class TelerikComboBox<TItem, TValue> : TelerikListBase<TItem, TValue, TValue>
{
    private static int _count;
    private readonly string _listId = "k-combobox-list-" + Interlocked.Increment(ref _count);

    /// <summary>
    /// Filterable is ignored, and the browser's datalist does its own matching. Telerik filters its
    /// popup list by the typed text only when Filterable is set.
    /// </summary>
    [Parameter] public bool Filterable { get; set; }
    [Parameter] public bool ShowClearButton { get; set; } = true;
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public RenderFragment<TItem> ItemTemplate { get; set; }

    private Task Pick(string text)
    {
        var items = Items;
        if (string.IsNullOrWhiteSpace(text)) return SetValue(default);
        var match = items.FindIndex(i => string.Equals(TextOf(i), text, StringComparison.CurrentCultureIgnoreCase));
        return match < 0 ? Task.CompletedTask : SetValue(ValueOf(items[match]));
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var items = Items;
        var selected = items.FindIndex(i => Equals(ValueOf(i), Value));
        El(b, 0, "span", Css("k-combobox", Class), Css("display:inline-flex", WidthStyle(Width)));
        b.OpenElement(3, "input");
        b.AddAttribute(4, "id", Id);
        b.AddAttribute(5, "class", "k-input");
        b.AddAttribute(6, "style", "flex:1;min-width:0");
        b.AddAttribute(7, "list", _listId);
        b.AddAttribute(8, "placeholder", Placeholder);
        b.AddAttribute(9, "disabled", !Enabled);
        b.AddAttribute(10, "value", selected < 0 ? "" : TextOf(items[selected]));
        b.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Pick(e.Value?.ToString())));
        AddExtra(b, 12);
        b.CloseElement();
        if (ShowClearButton && selected >= 0)
        {
            b.OpenElement(13, "button");
            b.AddAttribute(14, "type", "button");
            b.AddAttribute(15, "class", "k-clear-value");
            b.AddAttribute(16, "aria-label", "Clear");
            b.AddAttribute(17, "onclick", EventCallback.Factory.Create(this, () => SetValue(default)));
            b.AddContent(18, "×");
            b.CloseElement();
        }
        b.OpenElement(20, "datalist");
        b.AddAttribute(21, "id", _listId);
        foreach (var item in items)
        {
            b.OpenElement(22, "option");
            b.AddAttribute(23, "value", TextOf(item));
            if (ItemTemplate != null) b.AddContent(24, ItemTemplate(item));
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
    }
}

/// <summary>A multiple select; Value is the list of the selected items' values.</summary>
public class TelerikMultiSelect<TItem, TValue> : TelerikListBase<TItem, TValue, List<TValue>>
{
    [Parameter] public Expression<Func<List<TValue>>> ValueExpression { get; set; }
    [Parameter] public string Placeholder { get; set; }
    /// <summary>
    /// AutoClose is ignored. In Telerik it decides whether the popup closes after each pick, while
    /// this stub is a native multiple select with no popup and no tags for the chosen items.
    /// </summary>
    [Parameter] public bool AutoClose { get; set; } = true;
    [Parameter] public EventCallback<object> OnChange { get; set; }

    private protected override Task Changed(List<TValue> value) => OnChange.InvokeAsync(value);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var items = Items;
        Open(b, "select", "k-multiselect");
        b.AddAttribute(10, "multiple", true);
        b.AddAttribute(11, "title", Placeholder);
        b.AddAttribute(12, "aria-label", Placeholder);
        b.AddAttribute(13, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            SetValue(((e.Value is string one ? new[] { one } : (e.Value as System.Collections.IEnumerable)?.Cast<object>()) ?? Array.Empty<object>())
                .Select(s => int.TryParse(s?.ToString(), out var i) ? i : -1)
                .Where(i => i >= 0 && i < items.Count)
                .Select(i => ValueOf(items[i])).ToList())));
        for (var i = 0; i < items.Count; i++)
        {
            b.OpenElement(20, "option");
            b.AddAttribute(21, "value", i.ToString(CultureInfo.InvariantCulture));
            b.AddAttribute(22, "selected", Value?.Contains(ValueOf(items[i])) == true);
            b.AddContent(23, TextOf(items[i]));
            b.CloseElement();
        }
        b.CloseElement();
    }
}

public class TelerikPager : TelerikComponentBase
{
    [Parameter] public int Total { get; set; }
    [Parameter] public int PageSize { get; set; } = 10;
    [Parameter] public int Page { get; set; } = 1;
    [Parameter] public EventCallback<int> PageChanged { get; set; }

    private async Task Go(int page)
    {
        Page = page;
        await PageChanged.InvokeAsync(page);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b) => Util.Pager(b, this, Total, PageSize, Math.Max(1, Page), Go, false);
}

public class TelerikTabStrip : TelerikComponentBase
{
    internal readonly List<TabStripTab> Tabs = new();
    private int _active;

    [Parameter] public int ActiveTabIndex { get; set; }
    [Parameter] public EventCallback<int> ActiveTabIndexChanged { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void OnParametersSet() => _active = ActiveTabIndex;

    internal bool IsActive(TabStripTab tab) => Tabs.IndexOf(tab) == _active;

    internal void Changed() => StateHasChanged();

    private async Task Select(int index)
    {
        _active = index;
        await ActiveTabIndexChanged.InvokeAsync(index);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        El(b, 0, "div", "k-tabstrip");
        AddExtra(b, 2);
        El(b, 3, "div", "k-tabstrip-items");
        b.AddAttribute(5, "role", "tablist");
        for (var i = 0; i < Tabs.Count; i++)
        {
            var index = i;
            b.OpenElement(6, "button");
            b.AddAttribute(7, "type", "button");
            b.AddAttribute(8, "role", "tab");
            b.AddAttribute(9, "aria-selected", i == _active ? "true" : "false");
            b.AddAttribute(10, "class", i == _active ? "k-item k-active" : "k-item");
            b.AddAttribute(11, "style", i == _active ? "font-weight:bold" : null);
            b.AddAttribute(12, "onclick", EventCallback.Factory.Create(this, () => Select(index)));
            b.AddContent(13, Tabs[i].Title);
            b.CloseElement();
        }
        b.CloseElement();
        Cascade(b, 20, this, ChildContent);
        b.CloseElement();
    }
}

/// <summary>A tab; registers with its tab strip and shows its content while it is the active tab.</summary>
public class TabStripTab : TelerikComponentBase, IDisposable
{
    [CascadingParameter] internal TelerikTabStrip Strip { get; set; }
    [Parameter] public string Title { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void OnInitialized()
    {
        Strip?.Tabs.Add(this);
        Strip?.Changed();
    }

    public void Dispose()
    {
        if (Strip?.Tabs.Remove(this) == true) Strip.Changed();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (Strip != null && !Strip.IsActive(this)) return;
        El(b, 0, "div", "k-tabstrip-content k-active");
        b.AddAttribute(2, "role", "tabpanel");
        b.AddContent(3, ChildContent);
        b.CloseElement();
    }
}

/// <summary>An EditForm over Model: FormValidation, then the items, then the buttons (a submit button submits it).</summary>
public class TelerikForm : TelerikComponentBase
{
    [Parameter] public object Model { get; set; }
    [Parameter] public EventCallback<EditContext> OnSubmit { get; set; }
    [Parameter] public RenderFragment FormValidation { get; set; }
    /// <summary>
    /// Unlike Telerik, this stub generates no editors for the model when FormItems is missing and
    /// renders no Submit button when FormButtons is missing.
    /// </summary>
    [Parameter] public RenderFragment FormItems { get; set; }
    [Parameter] public RenderFragment FormButtons { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (Model == null) return;
        b.OpenComponent<EditForm>(0);
        b.AddComponentParameter(1, "Model", Model);
        if (OnSubmit.HasDelegate) b.AddComponentParameter(2, "OnSubmit", OnSubmit);
        b.AddComponentParameter(3, "class", "k-form");
        b.AddComponentParameter(4, "ChildContent", (RenderFragment<EditContext>)(context => c =>
        {
            c.AddContent(0, FormValidation);
            TelerikWindow.Part(c, 1, "k-form-layout", "display:flex;flex-direction:column;gap:8px", FormItems);
            TelerikWindow.Part(c, 10, "k-form-buttons", "margin-top:8px", FormButtons);
        }));
        b.CloseComponent();
    }
}

/// <summary>A labelled text input for one property of the form's model (or the given Template), with its validation messages.</summary>
public class FormItem : TelerikComponentBase, IDisposable
{
    private static int _count;
    private readonly string _id = "k-form-item-" + Interlocked.Increment(ref _count);
    private EditContext _subscribed;

    [CascadingParameter] internal EditContext Context { get; set; }
    [Parameter] public string Field { get; set; }
    [Parameter] public string LabelText { get; set; }
    [Parameter] public RenderFragment Template { get; set; }

    protected override void OnParametersSet()
    {
        if (_subscribed != Context)
        {
            Dispose();
            _subscribed = Context;
            if (Context != null) Context.OnValidationStateChanged += Revalidated;
        }
    }

    private void Revalidated(object sender, ValidationStateChangedEventArgs e) => StateHasChanged();

    public void Dispose()
    {
        if (_subscribed != null) _subscribed.OnValidationStateChanged -= Revalidated;
    }

    private void Set(object text)
    {
        var model = Context.Model;
        var property = model.GetType().GetProperty(Field);
        property?.SetValue(model, ConvertTo(text?.ToString(), property.PropertyType));
        Context.NotifyFieldChanged(new FieldIdentifier(model, Field));
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        El(b, 0, "div", "k-form-field");
        if (Template != null) b.AddContent(2, Template);
        else if (Field != null && Context != null)
        {
            El(b, 3, "label", "k-label k-form-label");
            b.AddAttribute(5, "for", _id);
            b.AddContent(6, LabelText ?? Field);
            b.CloseElement();
            // Always a text input. Telerik picks the editor by the property's type, such as a
            // numeric box, a date picker or a checkbox.
            b.OpenElement(7, "input");
            b.AddAttribute(8, "id", _id);
            b.AddAttribute(9, "type", "text");
            b.AddAttribute(10, "class", "k-input k-textbox form-control");
            b.AddAttribute(11, "value", Util.Get(Context.Model, Field)?.ToString());
            b.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(e.Value)));
            b.CloseElement();
            foreach (var message in Context.GetValidationMessages(new FieldIdentifier(Context.Model, Field)))
            {
                El(b, 13, "div", "k-form-error validation-message");
                b.AddContent(15, message);
                b.CloseElement();
            }
        }
        b.CloseElement();
    }
}
