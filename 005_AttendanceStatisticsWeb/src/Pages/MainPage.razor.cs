/*
 * Serves the root route as a loading screen that only shows a title, a spinner and "Loading" text
 * while it forwards the user elsewhere. On initialization it subscribes to StateManager changes
 * and runs the handler immediately. The handler sends Student users to "studentpage" and any other
 * access level to "overview", and it runs again on every later state change until Dispose removes
 * the subscription.
 */
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;

namespace AttendanceStatistics.Web.Pages;

[Route("/")]
public class MainPage : ComponentBase, IDisposable
{
    [Inject]
    private TranslationService Localizer { get; set; } = null!;

    [Inject]
    private UserAccessManager UserAccess { get; set; } = null!;

    [Inject]
    private StateManager State { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // The title is built from three content nodes, for example "Loading - Attendance
        // statistics".
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, Localizer["Loading"]);
            title.AddContent(3, " - ");
            title.AddContent(4, Localizer["AttendanceStatistics"]);
        }));
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "page-container-fluid");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "loading-container");
        // The status role and aria-label let assistive technology announce the loading state.
        builder.AddAttribute(10, "role", "status");
        builder.AddAttribute(11, "aria-label", (string)Localizer["Loading"]);

        builder.OpenComponent<TelerikLoader>(12);
        builder.AddComponentParameter(13, "Size", "lg");
        builder.AddComponentParameter(14, "Type", LoaderType.ConvergingSpinner);
        builder.AddComponentParameter(15, "ThemeColor", "primary");
        builder.CloseComponent();

        builder.OpenElement(17, "p");
        builder.AddAttribute(18, "class", "loading-text");
        builder.AddContent(19, Localizer["Loading"]);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        State.OnChange += HandleStateChange;
        HandleStateChange();
    }

    public void Dispose()
    {
        State.OnChange -= HandleStateChange;
    }

    private async void HandleStateChange()
    {
        // Only an exact Student match goes to the student page, and all other levels go to the
        // overview.
        if (UserAccess.UserAccessLevel == ELDANOR.Common.Absence.AccessLevel.Student)
            Navigation.NavigateTo("studentpage");
        else
            Navigation.NavigateTo("overview");
    }
}
