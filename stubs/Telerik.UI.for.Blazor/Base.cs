// Stand-in for Telerik UI for Blazor, written for ELDANOR (not Telerik's code): the base class of every component and
// the helpers that they share (reading fields of the data items, formatting, sorting, the pager).
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

/// <summary>
/// Base of every stand-in component. Parameters whose value does not fit the property type exactly (the apps pass a
/// LocalizedString where a string is declared, an int where a double is) are converted instead of failing; unknown
/// attributes (e.g. <c>class</c>) are kept in <see cref="Attributes"/> and put on the component's main element.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public abstract class TelerikComponentBase : ComponentBase
{
    private static readonly ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>> Maps = new();

    protected Dictionary<string, object> Attributes { get; private set; }

    public override Task SetParametersAsync(ParameterView parameters)
    {
        var map = Maps.GetOrAdd(GetType(), t => t
            .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(p => p.IsDefined(typeof(ParameterAttribute)) || p.IsDefined(typeof(CascadingParameterAttribute)))
            .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase));
        var exact = true;
        foreach (var p in parameters)
        {
            if (!map.TryGetValue(p.Name, out var pi) || (p.Value != null && !pi.PropertyType.IsInstanceOfType(p.Value)))
            {
                exact = false;
                break;
            }
        }
        if (exact) return base.SetParametersAsync(parameters);
        foreach (var p in parameters)
        {
            if (map.TryGetValue(p.Name, out var pi)) pi.SetValue(this, ConvertTo(p.Value, pi.PropertyType));
            else (Attributes ??= new())[p.Name] = p.Value;
        }
        return base.SetParametersAsync(ParameterView.Empty);
    }

    internal static object ConvertTo(object value, Type type)
    {
        if (value == null || type.IsInstanceOfType(value)) return value;
        var target = Nullable.GetUnderlyingType(type) ?? type;
        if (target == typeof(string)) return value.ToString();
        if (target.IsEnum) return value is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, value);
        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
        {
            if (value is string text && string.IsNullOrWhiteSpace(text))
            {
                return type == target && target.IsValueType ? Activator.CreateInstance(target) : null;
            }
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
        return value;
    }

    internal static T To<T>(object value) => value is T t ? t : (T)ConvertTo(value, typeof(T));

    /// <summary>Adds the unknown attributes that the caller gave (class, style, aria-*).</summary>
    protected void AddExtra(RenderTreeBuilder builder, int sequence)
    {
        if (Attributes != null) builder.AddMultipleAttributes(sequence, Attributes);
    }

    /// <summary>Opens an element with its class and style (null ones are left out); uses sequence numbers seq to seq + 2.</summary>
    internal static void El(RenderTreeBuilder b, int seq, string tag, string css, string style = null)
    {
        b.OpenElement(seq, tag);
        b.AddAttribute(seq + 1, "class", css);
        b.AddAttribute(seq + 2, "style", style);
    }

    /// <summary>Renders content inside a CascadingValue of the given value; uses sequence numbers seq to seq + 4.</summary>
    internal static void Cascade<T>(RenderTreeBuilder b, int seq, T value, RenderFragment content, bool isFixed = true)
    {
        b.OpenComponent<CascadingValue<T>>(seq);
        b.AddComponentParameter(seq + 1, "Value", value);
        b.AddComponentParameter(seq + 2, "IsFixed", isFixed);
        b.AddComponentParameter(seq + 3, "ChildContent", content);
        b.CloseComponent();
    }

internal static string Css(params string[] parts) => string.Join(" ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));

    internal static string WidthStyle(string width) => string.IsNullOrEmpty(width) ? null : "width:" + width;
}

internal static class Util
{
    /// <summary>Reads a property (or field) path such as "Name" or "Student.Name" from an item.</summary>
    public static object Get(object item, string path)
    {
        if (item == null || string.IsNullOrEmpty(path)) return null;
        foreach (var part in path.Split('.'))
        {
            if (item == null) return null;
            var type = item.GetType();
            var prop = type.GetProperty(part, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            if (prop != null)
            {
                item = prop.GetValue(item);
                continue;
            }
            var field = type.GetField(part, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            if (field == null) return null;
            item = field.GetValue(item);
        }
        return item;
    }

    public static bool Has(object item, string member) =>
        item != null && (item.GetType().GetProperty(member) != null || item.GetType().GetField(member) != null);

    /// <summary>Formats with "{0:...}" style or plain format strings; numbers are rounded to two decimals.</summary>
    public static string Format(object value, string format)
    {
        if (value == null) return "";
        if (value is double or float or decimal) value = Math.Round(Convert.ToDecimal(value), 2);
        if (string.IsNullOrEmpty(format)) return value is decimal d ? d.ToString("0.##", CultureInfo.CurrentCulture) : value.ToString();
        if (format.Contains("{0")) return string.Format(CultureInfo.CurrentCulture, format, value);
        return value is IFormattable f ? f.ToString(format, CultureInfo.CurrentCulture) : value.ToString();
    }

    public static double ToDouble(object value)
    {
        try
        {
            return value == null ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
        {
            return 0;
        }
    }

    public static int Compare(object a, object b)
    {
        if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
        if (a.GetType() == b.GetType() && a is IComparable c) return c.CompareTo(b);
        return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
    }

    public static readonly IComparer<object> Comparer = Comparer<object>.Create(Compare);

    /// <summary>Pager shared by TelerikPager and TelerikGrid: previous/next, page numbers (or a number box), range text.</summary>
    public static void Pager(RenderTreeBuilder b, object receiver, int total, int pageSize, int page, Func<int, Task> go, bool input)
    {
        pageSize = Math.Max(1, pageSize);
        var pages = Math.Max(1, (total + pageSize - 1) / pageSize);
        TelerikComponentBase.El(b, 0, "div", "k-pager", "display:flex;gap:4px;align-items:center;flex-wrap:wrap;margin-top:6px");
        PagerButton(b, receiver, "‹", page - 1, page > 1, false, go);
        if (input)
        {
            b.OpenElement(10, "input");
            b.AddAttribute(11, "type", "number");
            b.AddAttribute(12, "class", "k-pager-input");
            b.AddAttribute(13, "min", 1);
            b.AddAttribute(14, "max", pages);
            b.AddAttribute(15, "style", "width:4em");
            b.AddAttribute(16, "value", page);
            b.AddAttribute(17, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(receiver,
                e => int.TryParse(e.Value?.ToString(), out var p) ? go(Math.Clamp(p, 1, pages)) : Task.CompletedTask));
            b.CloseElement();
            b.AddContent(18, " / " + pages);
        }
        else
        {
            var first = Math.Max(1, Math.Min(page - 4, pages - 9));
            for (var p = first; p <= Math.Min(pages, first + 9); p++)
            {
                PagerButton(b, receiver, p.ToString(CultureInfo.InvariantCulture), p, true, p == page, go);
            }
        }
        PagerButton(b, receiver, "›", page + 1, page < pages, false, go);
        TelerikComponentBase.El(b, 30, "span", "k-pager-info");
        b.AddContent(32, total == 0 ? "0" : $"{(page - 1) * pageSize + 1} - {Math.Min(total, page * pageSize)} / {total}");
        b.CloseElement();
        b.CloseElement();
    }

    private static void PagerButton(RenderTreeBuilder b, object receiver, string text, int target, bool enabled, bool selected, Func<int, Task> go)
    {
        b.OpenElement(20, "button");
        b.AddAttribute(21, "type", "button");
        b.AddAttribute(22, "class", selected ? "k-button k-selected" : "k-button");
        b.AddAttribute(23, "disabled", !enabled);
        b.AddAttribute(24, "style", selected ? "font-weight:bold" : null);
        b.AddAttribute(25, "onclick", EventCallback.Factory.Create(receiver, () => go(target)));
        b.AddContent(26, text);
        b.CloseElement();
    }
}
