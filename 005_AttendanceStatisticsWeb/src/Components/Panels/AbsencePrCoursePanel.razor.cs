/*
 * Loads one student's per-course absence figures for a date range and orders them by absence
 * percentage, highest first, for the panel's markup. Initialization subscribes to
 * StateManager.OnChange and runs a first load, and each state change reloads. A version counter
 * lets only the newest load store data and clear the loading flag. Dispose unsubscribes.
 */
using Microsoft.AspNetCore.Components;
using ELDANOR.Data.Models.Absence.Students;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Services;

namespace AttendanceStatistics.Web.Components.Panels;

public partial class AbsencePrCoursePanel : ComponentBase, IDisposable
{
    [Inject] private TranslationService Localizer { get; set; } = null!;
    [Inject] private NotificationManager Notify { get; set; } = null!;
    [Inject] private StateManager State { get; set; } = null!;
    [Inject] private AbsenceApiService Api { get; set; } = null!;

    [Parameter] public string Title { get; set; } = "";
    [Parameter] public string? StudentId { get; set; }
    [Parameter] public DateTime? StartDate { get; set; }
    [Parameter] public DateTime? EndDate { get; set; }

    private List<StudentAbsencePrCourse>? absenceData;
    private bool isLoading = true;
    private int loadVersion;

    protected override async Task OnInitializedAsync()
    {
        Title = Localizer["AbsencePerCourse"];
        State.OnChange += HandleStateChange;
        HandleStateChange();
    }

    public void Dispose() => State.OnChange -= HandleStateChange;

    private async void HandleStateChange() => await LoadData();

    private async Task LoadData()
    {
        // With a blank StudentId nothing is requested and isLoading keeps its value, which is true
        // if no load has run yet.
        if (string.IsNullOrWhiteSpace(StudentId)) return;
        var version = ++loadVersion;
        isLoading = true;
        try
        {
            var (start, end) = State.GetDateRange("StudentDetail", StartDate, EndDate);
            var result = await Api.GetStudentAbsencePrCourseAsync(StudentId, start, end, true);
            if (version != loadVersion) return;
            // The descending sort puts, for example, a course at 40% above one at 12%.
            absenceData = result.OrderByDescending(a => a.AbsencePercent).ToList();
        }
        catch (Exception ex)
        {
            // The catch does not check the version, so a superseded load that fails still shows an
            // error. absenceData keeps its previous list.
            Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
        }
        finally
        {
            if (version == loadVersion)
            {
                isLoading = false;
                StateHasChanged();
            }
        }
    }
}
