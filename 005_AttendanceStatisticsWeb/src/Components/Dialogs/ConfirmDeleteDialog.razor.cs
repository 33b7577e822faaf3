/*
 * Shows a modal Telerik window that asks the user to confirm a deletion, built directly as a
 * render tree in C# rather than in Razor markup. BuildRenderTree gives the window three render
 * fragments: one for its body, one for its title-bar action and one for its footer buttons.
 * Visible works as a two-way bound parameter, so each code path that changes it sets the local
 * value and then raises VisibleChanged to update the parent's bound value. Both footer buttons
 * await the parent's OnConfirm or OnCancel handler before hiding the dialog.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;
using AttendanceStatistics.Web.Localization;

namespace AttendanceStatistics.Web.Components.Dialogs
{
    /// <summary>
    /// Confirm delete dialog
    /// </summary>
    public class ConfirmDeleteDialog : ComponentBase
    {
        /// <summary>
        /// This is added as a valueless attribute to each plain element rendered here, so that
        /// scoped CSS rules selecting on this attribute apply to those elements.
        /// </summary>
        private const string CssScope = "b-z25tnkjjtz";

        [Inject]
        private TranslationService Localizer { get; set; } = null!;

        [Parameter]
        public bool Visible { get; set; }

        [Parameter]
        public EventCallback<bool> VisibleChanged { get; set; }

        [Parameter]
        public string? Message { get; set; }

        [Parameter]
        public string? EntityName { get; set; }

        [Parameter]
        public EventCallback OnConfirm { get; set; }

        [Parameter]
        public EventCallback OnCancel { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikWindow>(0);
            builder.AddComponentParameter(1, "Class", "confirm-delete-window");
            builder.AddComponentParameter(2, "Visible", Visible);
            // Visibility changes raised by the window itself, such as from the Close action, go
            // through HandleVisibleChanged; OnCancel is not raised on this path.
            builder.AddComponentParameter(3, "VisibleChanged", EventCallback.Factory.Create<bool>(this, HandleVisibleChanged));
            builder.AddComponentParameter(4, "Modal", true);
            builder.AddComponentParameter(5, "Width", "400px");
            builder.AddComponentParameter(6, "WindowTitle", Text("ConfirmDeletion"));
            // Method groups are cast to RenderFragment so the window can invoke them whenever it
            // renders that section.
            builder.AddComponentParameter(7, "WindowContent", (RenderFragment)BuildContent);
            builder.AddComponentParameter(8, "WindowActions", (RenderFragment)BuildActions);
            builder.AddComponentParameter(9, "WindowFooter", (RenderFragment)BuildFooter);
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps a localized lookup as a fragment, because the window title and the button contents
        /// are RenderFragment parameters rather than strings.
        /// </summary>
        private RenderFragment Text(string key) => builder => builder.AddContent(0, Localizer[key]);

        private void BuildContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "confirm-delete-container");
            builder.AddAttribute(2, CssScope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "confirm-icon");
            builder.AddAttribute(5, CssScope);
            builder.OpenElement(6, "i");
            builder.AddAttribute(7, "class", "bi bi-exclamation-triangle-fill text-warning");
            builder.AddAttribute(8, CssScope);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", "confirm-message");
            builder.AddAttribute(11, CssScope);
            // A null, empty or whitespace-only Message falls back to the localized default
            // question. The two branches use distinct sequence numbers (12 and 13), so the
            // renderer treats them as different content.
            if (!string.IsNullOrWhiteSpace(Message))
            {
                builder.AddContent(12, Message);
            }
            else
            {
                builder.AddContent(13, Localizer["AreYouSureDelete"]);
            }
            builder.CloseElement();

            // The whole entity-name paragraph is omitted when EntityName is null or blank.
            if (!string.IsNullOrWhiteSpace(EntityName))
            {
                builder.OpenElement(14, "p");
                builder.AddAttribute(15, "class", "entity-name");
                builder.AddAttribute(16, CssScope);
                builder.OpenElement(17, "strong");
                builder.AddAttribute(18, CssScope);
                builder.AddContent(19, EntityName);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void BuildActions(RenderTreeBuilder builder)
        {
            // Adds the window's built-in Close button to the title bar; closing through it reaches
            // HandleVisibleChanged with false.
            builder.OpenComponent<WindowAction>(0);
            builder.AddComponentParameter(1, "Name", "Close");
            builder.CloseComponent();
        }

        private void BuildFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dialog-buttons");
            builder.AddAttribute(2, CssScope);

            builder.OpenComponent<TelerikButton>(3);
            builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddComponentParameter(5, "ThemeColor", "base");
            builder.AddComponentParameter(6, "ChildContent", Text("No"));
            builder.CloseComponent();

            // Inserts a newline between the two buttons so they are separated by whitespace, as
            // they would be if written on separate lines in markup.
            builder.AddMarkupContent(7, "\n");

            builder.OpenComponent<TelerikButton>(8);
            builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
            builder.AddComponentParameter(10, "ThemeColor", "warning");
            builder.AddComponentParameter(11, "ChildContent", Text("YesDelete"));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Stores the window's reported state before notifying the parent, so the next render
        /// passes the same value back to the window.
        /// </summary>
        private async Task HandleVisibleChanged(bool visible)
        {
            Visible = visible;
            await VisibleChanged.InvokeAsync(visible);
        }

        private async Task Confirm()
        {
            // The parent's handler is awaited first, so the dialog stays open until it finishes.
            // If the handler throws, the lines that hide the dialog are not reached.
            await OnConfirm.InvokeAsync();
            Visible = false;
            await VisibleChanged.InvokeAsync(false);
        }

        private async Task Cancel()
        {
            // As in Confirm, the cancel handler completes before the dialog hides itself and
            // reports false.
            await OnCancel.InvokeAsync();
            Visible = false;
            await VisibleChanged.InvokeAsync(false);
        }
    }
}
