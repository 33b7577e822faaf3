/*
 * Builds the app shell by hand as a render tree. A Telerik root wraps a site wrapper that holds an
 * optional sidebar, the top bar, the page body inside an error boundary, a click-to-close overlay,
 * the shared notification host and the session-expired dialog. Whether the sidebar shows, and
 * whether it is open, comes from the injected access and state managers. Component references
 * captured during rendering give the notification host to NotificationManager and the error
 * boundary to RecoverFromError.
 */
using AttendanceStatistics.Web.Components.Dialogs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;
using ELDANOR.Common.Absence;

namespace AttendanceStatistics.Web.Shared;

public partial class MainLayout
{
    /// <summary>
    /// The Telerik root is outermost so every Telerik component below it, including the
    /// notification host, renders inside it. Sequence numbers are fixed literals that the diff uses
    /// to match frames between renders, so keep them constant and unique.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikRootComponent>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildSiteWrapper);
        builder.CloseComponent();
    }

    private void BuildSiteWrapper(RenderTreeBuilder builder)
    {
        // Employees get no sidebar at all. For example, an employee gets the classes "site-wrapper
        // no-sidebar sidebar-is-collapsed" even when SidebarOpen is true, while another user with
        // SidebarOpen true gets "site-wrapper  sidebar-is-open".
        var hideSidebar = Uam.UserAccessLevel == AccessLevel.Employee;

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "site-wrapper " + (hideSidebar ? "no-sidebar" : "") + " " + (State.SidebarOpen && !hideSidebar ? "sidebar-is-open" : "sidebar-is-collapsed"));

        if (!hideSidebar)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "sidebar " + (State.SidebarOpen ? "open" : "collapsed"));
            builder.OpenComponent<Sidebar>(6);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "main-content");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "top-bar");
        builder.OpenComponent<TopBar>(11);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "page-content");
        builder.OpenComponent<ErrorBoundary>(15);
        // ErrorBoundary shows Body until a descendant throws, then switches to BuildErrorContent;
        // the captured reference lets RecoverFromError reset it.
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(content => content.AddContent(17, Body)));
        builder.AddAttribute(18, "ErrorContent", (RenderFragment<Exception>)BuildErrorContent);
        builder.AddComponentReferenceCapture(34, value => _errorBoundary = (ErrorBoundary)value);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "sidebar-overlay " + (State.SidebarOpen ? "visible" : ""));
        builder.AddAttribute(38, "role", "button");
        builder.AddAttribute(39, "tabindex", "0");
        builder.AddAttribute(40, "aria-label", Localizer["CloseSidebarOverlay"]);
        // Clicking the overlay toggles the sidebar through StateManager; the overlay carries the
        // "visible" class only while SidebarOpen is true.
        builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, State.ToggleSidebar));
        builder.AddEventPreventDefaultAttribute(42, "onkeydown", true);
        builder.CloseElement();

        builder.OpenComponent<TelerikNotification>(44);
        builder.AddComponentParameter(45, "Class", "notification-container");
        // The captured instance is handed to NotificationManager so that its notifications appear
        // in this host.
        builder.AddComponentReferenceCapture(46, value => Notify.NotificationComponent = (TelerikNotification)value);
        builder.CloseComponent();

        builder.OpenComponent<SessionExpiredDialog>(48);
        // This is a two-way binding: the dialog reports a close through IsVisibleChanged, which
        // writes back to showSessionExpiredDialog so the next render keeps it hidden.
        builder.AddComponentParameter(49, "ReturnUrl", SessionManager.GetReturnUrl());
        builder.AddComponentParameter(50, "IsVisible", showSessionExpiredDialog);
        builder.AddComponentParameter(51, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => showSessionExpiredDialog = value));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// The try-again button calls RecoverFromError, which resets the boundary so Body renders
    /// again.
    /// </summary>
    private RenderFragment BuildErrorContent(Exception ex) => builder =>
    {
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "error-boundary-container");
        builder.AddMarkupContent(21, "<span class=\"bi bi-exclamation-triangle error-boundary-icon\"></span>");

        builder.OpenElement(22, "h3");
        builder.AddContent(23, Localizer["SomethingWentWrong"]);
        builder.CloseElement();

        builder.OpenElement(25, "p");
        builder.AddAttribute(26, "class", "error-boundary-message");
        builder.AddContent(27, Localizer["ErrorBoundaryMessage"]);
        builder.CloseElement();

        builder.OpenElement(29, "button");
        builder.AddAttribute(30, "class", "btn btn-primary");
        builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RecoverFromError));
        builder.AddMarkupContent(32, "<span class=\"bi bi-arrow-clockwise\"></span> ");
        builder.AddContent(33, Localizer["TryAgain"]);
        builder.CloseElement();

        builder.CloseElement();
    };
}
