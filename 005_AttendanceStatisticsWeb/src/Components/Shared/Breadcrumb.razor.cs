using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using Microsoft.AspNetCore.Components;

namespace AttendanceStatistics.Web.Components.Shared;

/// <summary>
/// Breadcrumb navigation bar that allows navigating back to parent and grandparent menus.
/// Usage: &lt;Breadcrumb Items="breadcrumbItems" /&gt;
/// </summary>
public partial class Breadcrumb : ComponentBase
{
    /// <summary>
    /// Defaults to an empty list, so the property is null only when a parent passes null
    /// explicitly.
    /// </summary>
    [Parameter]
    public List<BreadcrumbItem> Items { get; set; } = new();

    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private TranslationService Localizer { get; set; } = null!;

    private void Navigate(string url) => Navigation.SafeNavigateTo(ToRelative(url));

    /// <summary>
    /// Strips every leading slash, so "//reports/daily" becomes "reports/daily". The path is then
    /// relative to the base URI rather than the host root.
    /// </summary>
    private static string ToRelative(string url) => url.TrimStart('/');

    public class BreadcrumbItem
    {
        public string Label { get; set; } = "";
        public string Url { get; set; } = "";
    }
}
