using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using Microsoft.AspNetCore.Components;

namespace AttendanceStatistics.Web.Components.Shared;

/// <summary>A shared panel component for reports with loading, error, and empty states.</summary>
public partial class ReportPanel : ComponentBase
{
    /// <summary>Panel title displayed in the header.</summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>Optional icon class for the panel header.</summary>
    [Parameter] public string? Icon { get; set; }

    /// <summary>Additional CSS classes for the panel container.</summary>
    [Parameter] public string? CssClass { get; set; }

    /// <summary>Panel content.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>Optional custom header content (overrides Title and Icon).</summary>
    [Parameter] public RenderFragment? HeaderTemplate { get; set; }

    /// <summary>Optional header actions area (toolbar buttons, menus, etc.).</summary>
    [Parameter] public RenderFragment? HeaderActions { get; set; }

    /// <summary>Optional footer content.</summary>
    [Parameter] public RenderFragment? FooterTemplate { get; set; }

    /// <summary>Content shown when <see cref="IsEmpty"/> is true.</summary>
    [Parameter] public RenderFragment? EmptyTemplate { get; set; }

    /// <summary>Content shown when <see cref="HasError"/> is true.</summary>
    [Parameter] public RenderFragment? ErrorTemplate { get; set; }

    /// <summary>
    /// When true, shows a centered loading spinner inside the panel body
    /// so the panel itself remains visible during data fetch.
    /// </summary>
    [Parameter] public bool IsLoading { get; set; }

    /// <summary>Optional loading text displayed below the spinner.</summary>
    [Parameter] public string? LoadingText { get; set; }

    /// <summary>Set to true when the data source has an error state.</summary>
    [Parameter] public bool HasError { get; set; }

    /// <summary>Optional error message displayed when <see cref="HasError"/> is true and no ErrorTemplate is provided.</summary>
    [Parameter] public string? ErrorMessage { get; set; }

    /// <summary>Set to true when the data source has loaded but contains no data.</summary>
    [Parameter] public bool IsEmpty { get; set; }

    /// <summary>Optional empty-state message displayed when <see cref="IsEmpty"/> is true and no EmptyTemplate is provided.</summary>
    [Parameter] public string? EmptyMessage { get; set; }

    /// <summary>Optional page-specific key.</summary>
    [Parameter] public string? PersistKey { get; set; }

    /// <summary>Optional loader size for internal spinner: "sm", "md", "lg". Default is "md".</summary>
    [Parameter] public string LoaderSize { get; set; } = "md";

    /// <summary>Injected state manager.</summary>
    [Inject] private StateManager? StateManager { get; set; }
    [Inject] private TranslationService Localizer { get; set; } = null!;

    /// <summary>
    /// Loads nothing itself. The parent does the fetching and sets IsLoading, HasError and IsEmpty
    /// to drive which state the panel shows.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
    }
}
