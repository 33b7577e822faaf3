/*
 * Loads school-wide absence-day tendency data for a date range and reloads it whenever the shared
 * state manager reports a change. A version counter makes sure only the newest request updates the
 * panel. The loaded events also supply the day values for a flat watermark series.
 */
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;
using ELDANOR.Data.Models.Absence.Tendency;
using AttendanceStatistics.Web.Services;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Extensions;

namespace AttendanceStatistics.Web.Components.Panels;

public partial class AbsenceDaysSchoolPanel : ComponentBase, IDisposable
{
    [Inject] private TranslationService Localizer { get; set; } = default!;
    [Inject] private NotificationManager Notify { get; set; } = default!;
    [Inject] private StateManager State { get; set; } = default!;
    [Inject] private AbsenceApiService Api { get; set; } = default!;

    [Parameter] public DateTime? StartDate { get; set; }
    [Parameter] public DateTime? EndDate { get; set; }
    [Parameter] public string? PageContext { get; set; }
    [Parameter] public double? WatermarkLevel { get; set; }

    private bool isLoading;
    private AbsenceDaysResult? tendencyData;
    private int loadVersion;

    protected override async Task OnInitializedAsync()
    {
        // Observer pattern ile data re-fetch
        State.OnChange += HandleStateChange;
        // Starts the first load without awaiting it, since the async void handler returns no task.
        HandleStateChange();
    }

    public void Dispose()
    {
        // Removes the handler so later state changes no longer reach this component.
        State.OnChange -= HandleStateChange;
    }

    private async void HandleStateChange()
    {
        await LoadData();
    }

    private async Task LoadData()
    {
        // Each load takes a new version number: if load 1 finishes after load 2 has started, 1 !=
        // 2, so its result is dropped.
        var version = ++loadVersion;
        isLoading = true;
        
        try
        {
            // State'den tarihleri al
            var (startDate, endDate) = State.GetDateRange(PageContext ?? "Headmaster", StartDate, EndDate);

            // API'den veri al
            var data = await Api.GetAbsenceDaysSchoolAsync(startDate, endDate, State.OnlyActive);
            if (version != loadVersion)
                return;
            tendencyData = data;
        }
        catch (Exception ex)
        {
            Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
        }
        finally
        {
            // Only the newest load clears the loading flag and re-renders, on success and on error
            // alike.
            if (version == loadVersion)
            {
                isLoading = false;
                StateHasChanged();
            }
        }
    }

    private List<object> GetWatermarkData()
    {
        if (tendencyData.Events == null || !WatermarkLevel.HasValue)
            return new List<object>();

        // Gives one point per event day at the same level, so level 5 over three days yields three
        // points of 5.
        return tendencyData.Events
            .Select(e => new { Value = WatermarkLevel.Value, Day = e.Day })
            .ToList<object>();
    }
}
