/*
 * Renders a bare layout: the routed page's Body inside a "main" div and an inner "content px-4"
 * div, with no sidebar, top bar or error boundary.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace AttendanceStatistics.Web.Shared;

public partial class EmptyLayout
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "main");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "content px-4");
        builder.AddContent(4, Body);
        builder.CloseElement();
        builder.CloseElement();
    }
}
