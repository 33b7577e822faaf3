/*
 * Fetches today's sick count and absence events at the same time, stores them, and derives an
 * absence percentage and a rounded sick-count maximum from them; loading starts on initialization
 * when AutoLoad is true, or on refresh.
 */
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor;


namespace AttendanceStatistics.Web.Components.Panels;

public partial class TodayStatisticsPanel : ComponentBase
{
    [Inject]
    private TranslationService Localizer { get; set; } = null!;

    [Inject]
    private NotificationManager Notify { get; set; } = null!;
    [Inject]
    private AbsenceApiService Api { get; set; } = null!;

    private TodayStatistics? statistics;
    private bool isLoading;
    private int _sickCount;

    [Parameter] public bool AutoLoad { get; set; } = true;

    protected override async Task OnInitializedAsync()
    {
        if (!AutoLoad) return;
        // The load is not awaited, so initialization finishes at once and LoadData re-renders the
        // component itself when done.
        _ = LoadData();
    }
    private double _absentPercent =>
    statistics is { TotalStudents: > 0 }
        ? (double)statistics.AbsentToday / statistics.TotalStudents * 100.0
        : 0;

    /// <summary>
    /// Rounds up to the next multiple of 50 above the count: 73 gives (1 + 1) × 50 = 100, 100 gives
    /// 150, and zero or less gives 50.
    /// </summary>
    private double _sickTodayMax => _sickCount <= 0
            ? 50
            : (Math.Floor(_sickCount / 50.0) + 1) * 50.0;

    private async Task LoadData()
    {
        isLoading = true;
        try
        {
            Task<int> sickTask = Api.GetTodaySickCountAsync();
            Task<ELDANOR.Data.Models.Absence.Tendency.AbsenceDaysResult> absenceTask = Api.GetTodaysAbsenceAsync();

            // If either request fails, the exception reaches the catch before either field is
            // assigned.
            await Task.WhenAll(sickTask, absenceTask);

            _sickCount = await sickTask;
            ELDANOR.Data.Models.Absence.Tendency.AbsenceDaysResult result = await absenceTask;

            statistics = new TodayStatistics
            {
                AbsentToday = Convert.ToInt32(result.Events.Count())
            };
        }
        catch (Exception ex)
        {
            Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
        }
        finally
        {
            // Runs on success and failure alike, so the loading flag is cleared and the view
            // re-rendered.
            isLoading = false;
            StateHasChanged();
        }
    }

    private async void RefreshData()
    {
        _ = LoadData();
    }
}
