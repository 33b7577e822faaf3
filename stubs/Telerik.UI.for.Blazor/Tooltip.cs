// Stand-in for Telerik UI for Blazor, written for ELDANOR (not Telerik's code): the tooltip. A small JS module of this
// library (wwwroot/telerik-standin.js, loaded on demand) reports when the mouse enters or leaves an element that matches
// TargetSelector; the tooltip then shows its Template beside that element.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Telerik.Blazor.Components;

public class TooltipTemplateContext
{
    /// <summary>The target element's data-* attributes, keyed without the "data-" prefix (e.g. "sli-id").</summary>
    public Dictionary<string, string> DataAttributes { get; set; } = new();
}

public class TelerikTooltip : TelerikComponentBase, IAsyncDisposable
{
    private DotNetObjectReference<TooltipBridge> _bridge;
    private StandInJs _js;
    private string _registered;
    private TooltipTemplateContext _context;
    private double _left, _top;

    [Inject] private IServiceProvider Services { get; set; }
    [Parameter] public string TargetSelector { get; set; }
    [Parameter] public TooltipPosition Position { get; set; }
    [Parameter] public string Width { get; set; }
    [Parameter] public RenderFragment<TooltipTemplateContext> Template { get; set; }

    internal void Show(Dictionary<string, string> data, double left, double top, double right, double bottom)
    {
        _context = new TooltipTemplateContext { DataAttributes = data ?? new() };
        (_left, _top) = Position == TooltipPosition.Right ? (right + 8, top) : (left, bottom + 8);
        _ = InvokeAsync(StateHasChanged);
    }

    internal void Hide()
    {
        _context = null;
        _ = InvokeAsync(StateHasChanged);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (TargetSelector == _registered || string.IsNullOrWhiteSpace(TargetSelector)) return;
        _registered = TargetSelector;
        _js ??= Services.GetService<StandInJs>() ?? new StandInJs(Services.GetRequiredService<IJSRuntime>());
        _bridge ??= DotNetObjectReference.Create(new TooltipBridge(this));
        await _js.Call("tooltip", _bridge, TargetSelector);
    }

    public async ValueTask DisposeAsync()
    {
        if (_bridge != null)
        {
            await _js.Call("untooltip", _bridge);
            _bridge.Dispose();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (_context == null || Template == null) return;
        string N(double d) => d.ToString("0.#", CultureInfo.InvariantCulture);
        El(b, 0, "div", "k-tooltip k-popup", $"position:fixed;left:{N(_left)}px;top:{N(_top)}px;z-index:10020;background:#343a40;color:#fff;" +
            "padding:6px 8px;border-radius:4px;max-width:90vw;box-shadow:0 2px 8px rgba(0,0,0,.3);" + (Width == null ? "" : "width:" + Width));
        b.AddAttribute(3, "role", "tooltip");
        AddExtra(b, 4);
        b.AddContent(5, Template(_context));
        b.CloseElement();
    }
}

/// <summary>The object that the JS module calls back.</summary>
internal sealed class TooltipBridge
{
    private readonly TelerikTooltip _tooltip;
    public TooltipBridge(TelerikTooltip tooltip) => _tooltip = tooltip;

    [JSInvokable]
    public void Show(Dictionary<string, string> data, double left, double top, double right, double bottom) =>
        _tooltip.Show(data, left, top, right, bottom);

    [JSInvokable]
    public void Hide() => _tooltip.Hide();
}

/// <summary>Loads this library's JS module once per app (scoped service registered by AddTelerikBlazor).</summary>
internal sealed class StandInJs
{
    private readonly IJSRuntime _runtime;
    private Task<IJSObjectReference> _module;

    public StandInJs(IJSRuntime runtime) => _runtime = runtime;

    /// <summary>Calls a function of the module; failures (no browser, e.g. in component tests) are ignored.</summary>
    public async Task Call(string function, params object[] args)
    {
        try
        {
            _module ??= _runtime.InvokeAsync<IJSObjectReference>("import", "./_content/Telerik.UI.for.Blazor/telerik-standin.js").AsTask();
            var module = await _module;
            if (module != null) await module.InvokeVoidAsync(function, args);
        }
        catch (Exception)
        {
            // Tooltips are an aid only: where the module cannot run (no browser, component tests) they stay hidden.
        }
    }
}
