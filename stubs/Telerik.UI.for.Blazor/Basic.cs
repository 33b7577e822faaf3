// Stand-in for Telerik UI for Blazor, written for ELDANOR (not Telerik's code): root component with the confirm dialog,
// notification, loader, button, window and window action.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components;

/// <summary>Renders ChildContent, cascades a <see cref="DialogFactory"/> and shows its confirm dialogs one at a time.</summary>
public class TelerikRootComponent : TelerikComponentBase
{
    private readonly List<(string Text, string Title, TaskCompletionSource<bool> Answer)> _confirms = new();
    private DialogFactory _dialogs;

    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void OnInitialized() => _dialogs = new DialogFactory(this);

    internal Task<bool> Confirm(string text, string title)
    {
        var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        _confirms.Add((text, title, answer));
        _ = InvokeAsync(StateHasChanged);
        return answer.Task;
    }

    private void Answer(bool ok)
    {
        var first = _confirms[0];
        _confirms.RemoveAt(0);
        first.Answer.TrySetResult(ok);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        Cascade(b, 0, _dialogs, ChildContent);
        if (_confirms.Count == 0) return;
        var (text, title, _) = _confirms[0];
        TelerikWindow.Overlay(b, 10);
        El(b, 20, "div", "k-window k-dialog k-confirm", TelerikWindow.BoxStyle + "width:400px");
        b.AddAttribute(23, "role", "alertdialog");
        TelerikWindow.Part(b, 30, "k-window-titlebar", TelerikWindow.TitleStyle, c => c.AddContent(0, title));
        TelerikWindow.Part(b, 40, "k-window-content", "padding:12px", c => c.AddContent(0, text));
        TelerikWindow.Part(b, 50, "k-window-actions k-actions", TelerikWindow.FooterStyle, c =>
        {
            foreach (var (label, ok) in new[] { ("OK", true), ("Cancel", false) })
            {
                c.OpenElement(0, "button");
                c.AddAttribute(1, "type", "button");
                c.AddAttribute(2, "class", ok ? "k-button k-button-solid-primary" : "k-button");
                c.AddAttribute(3, "onclick", EventCallback.Factory.Create(this, () => Answer(ok)));
                c.AddContent(4, label);
                c.CloseElement();
            }
        });
        b.CloseElement();
    }
}

public class NotificationModel
{
    public string Text { get; set; }
    public string ThemeColor { get; set; }
    public int CloseAfter { get; set; } = 5000;
}

/// <summary>Shows each notification's text until CloseAfter milliseconds have passed (or its close button is clicked).</summary>
public class TelerikNotification : TelerikComponentBase
{
    private readonly List<NotificationModel> _shown = new();

    [Parameter] public string Class { get; set; }

    public void Show(NotificationModel model)
    {
        _shown.Add(model);
        _ = InvokeAsync(StateHasChanged);
        if (model.CloseAfter > 0) _ = HideLater(model);
    }

    private async Task HideLater(NotificationModel model)
    {
        await Task.Delay(model.CloseAfter);
        await InvokeAsync(() => Hide(model));
    }

    private void Hide(NotificationModel model)
    {
        if (_shown.Remove(model)) StateHasChanged();
    }

    private static string Color(string theme) => theme switch
    {
        "success" => "#198754",
        "error" => "#dc3545",
        "warning" => "#fd7e14",
        "info" => "#0d6efd",
        _ => "#495057"
    };

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        El(b, 0, "div", Css("k-notification-group", Class), "position:fixed;right:16px;bottom:16px;z-index:10010;display:flex;flex-direction:column;gap:8px");
        AddExtra(b, 3);
        foreach (var model in _shown)
        {
            b.OpenElement(4, "div");
            b.SetKey(model);
            b.AddAttribute(5, "class", "k-notification k-notification-" + model.ThemeColor);
            b.AddAttribute(6, "role", "alert");
            b.AddAttribute(7, "style", $"background:{Color(model.ThemeColor)};color:#fff;padding:8px 12px;border-radius:4px;min-width:220px;display:flex;justify-content:space-between;gap:8px");
            El(b, 8, "span", "k-notification-content");
            b.AddContent(10, model.Text);
            b.CloseElement();
            b.OpenElement(11, "button");
            b.AddAttribute(12, "type", "button");
            b.AddAttribute(13, "class", "k-notification-close");
            b.AddAttribute(14, "aria-label", "Close");
            b.AddAttribute(15, "style", "background:none;border:none;color:inherit;cursor:pointer");
            b.AddAttribute(16, "onclick", EventCallback.Factory.Create(this, () => Hide(model)));
            b.AddContent(17, "×");
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
    }
}

/// <summary>
/// This stub's enum has only ConvergingSpinner, while Telerik's LoaderType also offers Pulsing and
/// InfiniteSpinner; Type is never read here, so every loader draws the same rotating arc.
/// </summary>
public enum LoaderType { ConvergingSpinner }

/// <summary>A spinning SVG mark.</summary>
public class TelerikLoader : TelerikComponentBase
{
    [Parameter] public string Size { get; set; } = "md";
    [Parameter] public LoaderType Type { get; set; }
    [Parameter] public string ThemeColor { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var px = Size switch { "sm" => 16, "lg" => 40, _ => 24 };
        El(b, 0, "span", Css("k-loader", "k-loader-" + Size, "k-loader-converging-spinner", ThemeColor == null ? null : "k-loader-" + ThemeColor),
            "display:inline-block;color:" + (ThemeColor == "primary" || ThemeColor == null ? "#0d6efd" : ThemeColor));
        b.AddAttribute(3, "role", "status");
        b.AddAttribute(4, "aria-label", "Loading");
        AddExtra(b, 5);
        b.AddMarkupContent(6,
            $"<svg width=\"{px}\" height=\"{px}\" viewBox=\"0 0 24 24\" aria-hidden=\"true\"><circle cx=\"12\" cy=\"12\" r=\"9\" fill=\"none\" " +
            "stroke=\"currentColor\" stroke-width=\"3\" stroke-dasharray=\"40 17\"><animateTransform attributeName=\"transform\" " +
            "type=\"rotate\" from=\"0 12 12\" to=\"360 12 12\" dur=\"0.9s\" repeatCount=\"indefinite\"/></circle></svg>");
        b.CloseElement();
    }
}

public class TelerikButton : TelerikComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
    [Parameter] public string ThemeColor { get; set; } = "base";
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public string Class { get; set; }
    [Parameter] public ButtonType ButtonType { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", ButtonType == ButtonType.Submit ? "submit" : "button");
        b.AddAttribute(2, "class", Css("k-button k-button-md k-rounded-md k-button-solid", "k-button-solid-" + ThemeColor, Class));
        b.AddAttribute(3, "disabled", !Enabled);
        AddExtra(b, 4);
        if (OnClick.HasDelegate) b.AddAttribute(5, "onclick", OnClick);
        b.AddContent(6, ChildContent);
        b.CloseElement();
    }
}

/// <summary>A dialog box shown while Visible: title bar with actions, content and an optional footer.</summary>
public class TelerikWindow : TelerikComponentBase
{
    internal const string BoxStyle = "position:fixed;top:50%;left:50%;transform:translate(-50%,-50%);z-index:10001;background:#fff;" +
        "color:#212529;border:1px solid #ccc;border-radius:6px;box-shadow:0 8px 24px rgba(0,0,0,.25);display:flex;" +
        "flex-direction:column;max-width:95vw;max-height:95vh;";
    internal const string TitleStyle = "display:flex;justify-content:space-between;align-items:center;gap:8px;padding:8px 12px;border-bottom:1px solid #eee;font-weight:600";
    internal const string FooterStyle = "display:flex;justify-content:flex-end;gap:8px;padding:8px 12px;border-top:1px solid #eee";
    private bool _visible;

    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    [Parameter] public bool Modal { get; set; }
    /// <summary>
    /// Draggable is never read in this stub, so the window cannot be dragged by its title bar as a
    /// Telerik window can.
    /// </summary>
    [Parameter] public bool Draggable { get; set; } = true;
    [Parameter] public string Width { get; set; }
    [Parameter] public string Height { get; set; }
    [Parameter] public string Class { get; set; }
    [Parameter] public RenderFragment WindowTitle { get; set; }
    [Parameter] public RenderFragment WindowContent { get; set; }
    [Parameter] public RenderFragment WindowActions { get; set; }
    [Parameter] public RenderFragment WindowFooter { get; set; }

    protected override void OnParametersSet() => _visible = Visible;

    internal async Task CloseAsync()
    {
        _visible = false;
        StateHasChanged();
        await VisibleChanged.InvokeAsync(false);
    }

    internal static void Overlay(RenderTreeBuilder b, int seq)
    {
        b.OpenElement(seq, "div");
        b.AddAttribute(seq + 1, "class", "k-overlay");
        b.AddAttribute(seq + 2, "style", "position:fixed;inset:0;background:rgba(0,0,0,.4);z-index:10000");
        b.CloseElement();
    }

    internal static void Part(RenderTreeBuilder b, int seq, string css, string style, RenderFragment content)
    {
        b.OpenElement(seq, "div");
        b.AddAttribute(seq + 1, "class", css);
        b.AddAttribute(seq + 2, "style", style);
        b.AddContent(seq + 3, content);
        b.CloseElement();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (!_visible) return;
        Cascade(b, 0, this, (RenderFragment)(c =>
        {
            if (Modal) Overlay(c, 0);
            El(c, 10, "div", Css("k-window", Class));
            c.AddAttribute(12, "role", "dialog");
            c.AddAttribute(13, "aria-modal", Modal ? "true" : null);
            c.AddAttribute(14, "style", BoxStyle + (Width == null ? "" : "width:" + Width + ";") + (Height == null ? "" : "height:" + Height + ";"));
            AddExtra(c, 15);
            Part(c, 20, "k-window-titlebar", TitleStyle, t =>
            {
                Part(t, 0, "k-window-title", null, WindowTitle);
                Part(t, 10, "k-window-titlebar-actions", "display:flex;gap:4px", WindowActions);
            });
            Part(c, 30, "k-window-content", "padding:12px;overflow:auto;flex:1 1 auto", WindowContent);
            if (WindowFooter != null) Part(c, 40, "k-window-actions k-actions", FooterStyle, WindowFooter);
            c.CloseElement();
        }));
    }
}

/// <summary>A title-bar button; Name "Close" closes the window (through VisibleChanged) unless OnClick is given.</summary>
public class WindowAction : TelerikComponentBase
{
    [CascadingParameter] internal TelerikWindow Window { get; set; }
    [Parameter] public string Name { get; set; }
    [Parameter] public string Title { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }

    /// <summary>
    /// Only Name "Close" has a built-in effect here: Telerik's Minimize and Maximize actions change
    /// the window's state, but in this stub any other name without OnClick shows its name as text
    /// and does nothing.
    /// </summary>
    private async Task Click(MouseEventArgs e)
    {
        if (OnClick.HasDelegate) await OnClick.InvokeAsync(e);
        else if (Name == "Close" && Window != null) await Window.CloseAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "class", "k-button k-button-flat k-window-titlebar-action");
        b.AddAttribute(3, "title", Title ?? Name);
        b.AddAttribute(4, "aria-label", Title ?? Name);
        b.AddAttribute(5, "style", "background:none;border:none;cursor:pointer;font-size:1.2em");
        b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Click));
        b.AddContent(7, Name == "Close" ? "×" : Name);
        b.CloseElement();
    }
}
