/*
 * Renders the signed-in user's overview page at /overview by building its render tree by hand: a
 * header with the user name and buttons for reports and CSV export, two columns of panels, and a
 * CSV export dialog. On initialization it subscribes to the shared state's change event and also
 * runs the handler once. Each run either leaves the page for users below the teacher access level
 * or rebuilds the teacher report list that the print panel receives. Dispose removes the
 * subscription. The dialog's visibility is kept in a field that the export button sets and the
 * dialog writes back through its changed callback.
 */
using AttendanceStatistics.Web.Components.Dialogs;
using AttendanceStatistics.Web.Components.Panels;
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Services;
using AttendanceStatistics.Web.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AttendanceStatistics.Web.Pages;

[Layout(typeof(Shared.MainLayout))]
[Route("/overview")]
public class Overview : ComponentBase, IDisposable
{
    [Inject] private TranslationService Localizer { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private NotificationManager Notify { get; set; } = default!;
    [Inject] private UserAccessManager UserAccess { get; set; } = default!;
    [Inject] private StateManager State { get; set; } = default!;
    [Inject] private AbsenceApiService Api { get; set; } = default!;
    [Inject] private SessionManager Session { get; set; } = default!;
    
    /// <summary>
    /// Replaced as a whole by SetReports; it stays empty until the first state handling finds a
    /// teacher-level user.
    /// </summary>
    private List<PrintableReport> _teacherReports = [];
    /// <summary>
    /// Two-way bound to the CSV export dialog's IsVisible parameter.
    /// </summary>
    private bool _csvExportVisible;

    /// <summary>
    /// Sequence numbers are fixed literals tied to each call site so the renderer can match frames
    /// between renders; the conditional panels use 60 and 61 so their numbers stay apart from the
    /// rest.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, Localizer["Overview"]);
            title.AddContent(3, " - ");
            title.AddContent(4, Localizer["AttendanceStatistics"]);
        }));
        builder.CloseComponent();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "page-container-fluid");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "row");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "col-12");

        builder.OpenComponent<PageHeader>(11);
        builder.AddComponentParameter(12, "Title", (string)Localizer["Overview"]);
        builder.CloseComponent();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "page-header");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "header-left");
        builder.OpenElement(17, "h1");
        builder.AddContent(18, Localizer["Overview"]);
        builder.AddContent(19, " ");
        // Falls back to an empty string, so the heading renders without a name when no user
        // variables are loaded.
        builder.AddContent(20, UserAccess.UserVariablesObject?.UserName ?? "");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "header-actions HiddenInPrint");

        builder.OpenElement(23, "button");
        builder.AddAttribute(24, "href", "/reports");
        builder.AddAttribute(25, "class", "btn btn-default");
        // Navigation is done by this click handler, not by the href attribute.
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/reports")));
        builder.AddMarkupContent(27, "<span class=\"bi bi-file-text\"></span> ");
        builder.AddContent(28, Localizer["ViewReports"]);
        builder.CloseElement();

        builder.AddContent(29, " ");

        builder.OpenElement(30, "button");
        builder.AddAttribute(31, "class", "btn btn-default");
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCsvExport));
        builder.AddMarkupContent(33, "<span class=\"bi bi-file-earmark-spreadsheet\"></span> ");
        builder.AddContent(34, Localizer["OpenCsvExport"]);
        builder.CloseElement();

        // These four closes end header-actions, page-header, the col-12 column and the first row,
        // in that order; the page container stays open until the end.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "row");

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "col-12 col-md-6");
        builder.OpenComponent<ActivitiesPanel>(39);
        builder.CloseComponent();
        builder.OpenComponent<CoursesPanel>(40);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "col-12 col-md-6");
        builder.OpenComponent<PrintPanel>(43);
        // Passes the current list reference; because SetReports assigns a new list, the panel gets
        // the new reports on the next render.
        builder.AddComponentParameter(44, "Reports", _teacherReports);
        builder.CloseComponent();
        builder.OpenComponent<AbsenceTendencyPanel>(45);
        // May be null when no user variables object is present.
        builder.AddComponentParameter(46, "TeacherId", UserAccess.UserVariablesObject?.UserName);
        builder.AddComponentParameter(47, "Title", (string)Localizer["TotalAbsenceForYourLessons"]);
        builder.CloseComponent();
        builder.OpenComponent<MonitoredStudentsPanel>(48);
        builder.CloseComponent();
        // Only the Admin, InstitutionLeader and Lead access levels get the today statistics and
        // school absence days panels.
        if (UserAccess.UserAccessLevel == ELDANOR.Common.Absence.AccessLevel.Admin || UserAccess.UserAccessLevel == ELDANOR.Common.Absence.AccessLevel.InstitutionLeader || UserAccess.UserAccessLevel == ELDANOR.Common.Absence.AccessLevel.Lead)
        {
            builder.OpenComponent<TodayStatisticsPanel>(60);
            builder.CloseComponent();
            builder.OpenComponent<AbsenceDaysSchoolPanel>(61);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<CsvExportDialog>(49);
        builder.AddComponentParameter(50, "IsVisible", _csvExportVisible);
        // Storing the dialog's reported value keeps the next render from passing a stale
        // visibility back in; the callback targets this component, so it re-renders afterwards.
        builder.AddComponentParameter(51, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value =>
        {
            _csvExportVisible = value;
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Subscribing before the first call means later state changes run the same check and
        // refresh.
        State.OnChange += HandleStateChange;
        HandleStateChange();
    }

    public void Dispose()
    {
        // Detaches the handler so the state manager stops calling into a disposed page.
        State.OnChange -= HandleStateChange;
    }

    private async void HandleStateChange()
    {
        // Relies on the ordering of AccessLevel values: anything ranked below Teacher is turned
        // away.
        if (UserAccess.UserAccessLevel < ELDANOR.Common.Absence.AccessLevel.Teacher)
        {
            if (!Session.IsSessionExpired()) // refused at start: stay, the layout shows the session-expired dialog
                Navigation.NavigateTo("");
            return;
        }
        
        // Reached only at Teacher level or higher.
        SetReports();
    }

    private void SetReports()
    {
        // Both reports search by the current user name; the null-forgiving operator means a
        // missing UserVariablesObject throws here.
        _teacherReports = new List<PrintableReport>
        {
            new()
            {
                ReportKey = ReportKey.TeacherAbsence, 
                NameKey = "PrintTeacherAbsenceReport", 
                DescriptionKey = "PrintTeacherAbsenceReportDesc",
                SearchObject = UserAccess.UserVariablesObject!.UserName,
            },
            new()
            {
                ReportKey = ReportKey.ContactTeacherAbsence, 
                NameKey = "PrintContactTeacherAbsenceReport", 
                DescriptionKey = "PrintContactTeacherAbsenceReportDesc",
                SearchObject = UserAccess.UserVariablesObject!.UserName,
            },
        };
        
        // Needed because this can run from the state change event rather than from a UI event,
        // which would not re-render on its own.
        StateHasChanged();
    }

    private void OpenCsvExport()
    {
        // The click callback re-renders this component, which then passes true to the dialog.
        _csvExportVisible = true;
    }
}
