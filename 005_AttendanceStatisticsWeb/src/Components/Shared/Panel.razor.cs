using Microsoft.AspNetCore.Components;

namespace AttendanceStatistics.Web.Components.Shared;

/// <summary>
/// Reusable panel component with header, body, and optional footer
/// Provides consistent layout and styling for content sections
/// </summary>
public partial class Panel
{
    /// <summary>Panel title displayed in header</summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>Optional icon class (e.g., "bi-grid")</summary>
    [Parameter] public string? Icon { get; set; }

    /// <summary>Additional CSS class for customization</summary>
    [Parameter] public string? CssClass { get; set; }

    /// <summary>Panel body content</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>Custom header template (overrides Title and Icon)</summary>
    [Parameter] public RenderFragment? HeaderTemplate { get; set; }

    /// <summary>Optional header actions (buttons, etc.)</summary>
    [Parameter] public RenderFragment? HeaderActions { get; set; }

    /// <summary>Optional footer content</summary>
    [Parameter] public RenderFragment? FooterTemplate { get; set; }

    /// <summary>Empty state template (shown when IsEmpty is true)</summary>
    [Parameter] public RenderFragment? EmptyTemplate { get; set; }

    /// <summary>Error state template (shown when HasError is true)</summary>
    [Parameter] public RenderFragment? ErrorTemplate { get; set; }

    // ==================== State Management ====================

    /// <summary>Show loading spinner</summary>
    [Parameter] public bool IsLoading { get; set; }

    /// <summary>Loading text to display</summary>
    [Parameter] public string? LoadingText { get; set; }

    /// <summary>Show error state instead of content</summary>
    [Parameter] public bool HasError { get; set; }

    /// <summary>Error message to display</summary>
    [Parameter] public string? ErrorMessage { get; set; }

    /// <summary>Is collection empty (shows empty template)</summary>
    [Parameter] public bool IsEmpty { get; set; }

    /// <summary>Empty state message</summary>
    [Parameter] public string? EmptyMessage { get; set; }

    /// <summary>Size of the loader: sm, md, lg, xl</summary>
    [Parameter] public string LoaderSize { get; set; } = "md";

    // ==================== Collapse Support ====================

    /// <summary>If true, panel body can be collapsed</summary>
    [Parameter] public bool IsCollapsible { get; set; } = false;

    /// <summary>Collapsed state (controllable)</summary>
    [Parameter] public bool IsCollapsed { get; set; } = false;

    /// <summary>Callback when collapse state changes</summary>
    [Parameter] public EventCallback<bool> IsCollapsedChanged { get; set; }

    /// <summary>Optional key to persist collapsed state in localStorage</summary>
    [Parameter] public string? PersistKey { get; set; }

    [Inject] private Managers.StateManager StateManager { get; set; } = null!;
    [Inject] private Localization.TranslationService Localizer { get; set; } = null!;

    /// <summary>
    /// Stored state is read only once, at initialisation. A PersistKey set later does not reload
    /// it.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await RestoreCollapsedStateAsync();
    }

    /// <summary>
    /// The parent is notified before saving, so a slow or failing save never holds back the change.
    /// A failed save only loses the state for the next visit.
    /// </summary>
    private async Task ToggleCollapse()
    {
        IsCollapsed = !IsCollapsed;
        await IsCollapsedChanged.InvokeAsync(IsCollapsed);
        await PersistCollapsedStateAsync();
    }

    /// <summary>
    /// A blank PersistKey turns persistence off. The key format here must match
    /// PersistCollapsedStateAsync.
    /// </summary>
    private async Task RestoreCollapsedStateAsync()
    {
        if (string.IsNullOrWhiteSpace(PersistKey))
            return;

        try
        {
            // Read as object because the stored value can come back either as a bool or as a
            // JsonElement. Anything else, including null, leaves IsCollapsed at its parameter
            // value.
            var storedValue = await StateManager.GetCustomPreferenceAsync<object>($"panel-collapsed-{PersistKey}");

            if (storedValue is bool boolValue)
            {
                IsCollapsed = boolValue;
                // Notifying lets a two-way bound parent keep the restored value instead of
                // overwriting it on its next render.
                await IsCollapsedChanged.InvokeAsync(IsCollapsed);
                return;
            }

            // Only JSON true or false is accepted, since GetBoolean throws on any other kind.
            if (storedValue is System.Text.Json.JsonElement element &&
                (element.ValueKind == System.Text.Json.JsonValueKind.True || element.ValueKind == System.Text.Json.JsonValueKind.False))
            {
                IsCollapsed = element.GetBoolean();
                await IsCollapsedChanged.InvokeAsync(IsCollapsed);
            }
        }
        catch
        {
            // Panel still works if persisted state can't be restored.
        }
    }

    private async Task PersistCollapsedStateAsync()
    {
        if (string.IsNullOrWhiteSpace(PersistKey))
            return;

        try
        {
            await StateManager.SaveCustomPreferenceAsync($"panel-collapsed-{PersistKey}", IsCollapsed);
        }
        catch
        {
            // Collapse still works for the current session.
        }
    }
}
