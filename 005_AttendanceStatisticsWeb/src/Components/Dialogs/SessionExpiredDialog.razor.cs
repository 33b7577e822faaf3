/*
 * Shows a modal window after the session has expired, whose visibility is two-way bound through
 * IsVisible and IsVisibleChanged. Closing the window reports the new state through
 * HandleVisibleChanged. The login button first reports the dialog as closed, then forces a full
 * page load at the application's base address. All visible text comes from TranslationService.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;
using AttendanceStatistics.Web.Localization;
using static Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers;

namespace AttendanceStatistics.Web.Components.Dialogs
{
    public class SessionExpiredDialog : ComponentBase
    {
        [Inject]
        private NavigationManager Navigation { get; set; } = null!;

        [Inject]
        private TranslationService Localizer { get; set; } = null!;

        [Parameter]
        public bool IsVisible { get; set; }

        [Parameter]
        public EventCallback<bool> IsVisibleChanged { get; set; }

        [Parameter]
        public string? ReturnUrl { get; set; }

        /// <summary>
        /// Wired to the window's VisibleChanged, so a close from the window itself reaches the
        /// parent.
        /// </summary>
        private async Task HandleVisibleChanged(bool visible)
        {
            IsVisible = visible;
            await IsVisibleChanged.InvokeAsync(visible);
        }

        private async Task OnLoginClick()
        {
            // Close the dialog first
            IsVisible = false;
            // The parent is notified before navigation starts, so it can reset its own bound flag.
            await IsVisibleChanged.InvokeAsync(IsVisible);


            // Full page reload to log in again
            var loginUrl = Navigation.BaseUri;
            // With forceLoad true the browser reloads the page from the server instead of routing
            // on the client; BaseUri is the application root ending in a slash.
            Navigation.NavigateTo(loginUrl, forceLoad: true);
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<TelerikWindow>(0);
            __builder.AddComponentParameter(1, "Visible", IsVisible);
            __builder.AddComponentParameter(2, "VisibleChanged", EventCallback.Factory.Create<bool>(this, HandleVisibleChanged));
            // The modal setting keeps the page behind out of reach until the dialog is dismissed.
            __builder.AddComponentParameter(3, "Modal", true);
            __builder.AddComponentParameter(4, "Width", "500px");
            __builder.AddComponentParameter(5, "Height", "auto");
            __builder.AddComponentParameter(6, "Class", "session-expired-dialog");
            __builder.AddAttribute(7, "WindowTitle", (RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(8, "<i class=\"bi bi-exclamation-triangle-fill text-warning\" b-ybnv0ggmjs></i>\n        ");
                __builder2.AddContent(9, Localizer["SessionExpiredTitle", null]);
            }
            ));
            __builder.AddAttribute(10, "WindowContent", (RenderFragment)((__builder2) => {
                __builder2.OpenElement(11, "div");
                __builder2.AddAttribute(12, "class", "session-expired-content");
                __builder2.AddAttribute(13, "b-ybnv0ggmjs");
                __builder2.OpenElement(14, "p");
                __builder2.AddAttribute(15, "class", "lead");
                __builder2.AddAttribute(16, "b-ybnv0ggmjs");
                __builder2.AddContent(17, Localizer["SessionExpiredMessage", null]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(18, "\n            ");
                __builder2.OpenElement(19, "div");
                __builder2.AddAttribute(20, "class", "alert alert-info");
                __builder2.AddAttribute(21, "b-ybnv0ggmjs");
                __builder2.AddMarkupContent(22, "<i class=\"bi bi-info-circle\" b-ybnv0ggmjs></i>\n                ");
                __builder2.OpenElement(23, "span");
                __builder2.AddAttribute(24, "b-ybnv0ggmjs");
                __builder2.AddContent(25, Localizer["SessionWorkPreservedMessage", null]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(26, "\n\n                    ");
                __builder2.OpenComponent<TelerikButton>(27);
                // Clicking runs OnLoginClick, which closes the dialog and then reloads the page.
                __builder2.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnLoginClick));
                __builder2.AddComponentParameter(29, "ThemeColor", "primary");
                __builder2.AddAttribute(30, "ChildContent", (RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(31, "<i class=\"bi bi-box-arrow-in-right\" b-ybnv0ggmjs></i>\n                        ");
                    __builder3.AddContent(32, Localizer["LoginAgain", null]);
                }
                ));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
        }
    }
}
