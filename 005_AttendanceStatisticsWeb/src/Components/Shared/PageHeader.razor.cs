/*
 * Holds the code for a shared page header whose interval selector reads and writes the report
 * interval kept in the state manager under the "global" key. Picking a preset stores the matching
 * entry from the state's interval list and starts a preference save without awaiting it. Picking
 * Custom only opens the date picker, and ConfirmCustomInterval later stores the chosen dates and
 * saves.
 */
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Components.Shared;

/// <summary>Shared page header with optional only-active filter, interval selector, and calculation mode selector.</summary>
public partial class PageHeader : ComponentBase
{
    [Parameter] public string Title { get; set; } = "";
    [Parameter] public bool ShowIntervalSelector { get; set; } = true;
    [Parameter] public bool ShowOnlyActive { get; set; } = true;
    [Parameter] public bool ShowCalculationMode { get; set; } = true;
    [Parameter] public string? ExtraInfo { get; set; }

    [Inject] private TranslationService Localizer { get; set; } = null!;
    [Inject] private AbsenceApiService Api { get; set; } = null!;
    [Inject] private StateManager State { get; set; } = null!;

    private bool _showCustomDatePicker;
    /// <summary>
    /// The custom range starts as the last 30 days up to the moment the component is created.
    /// </summary>
    private DateTime _customStartDate = DateTime.Now.AddDays(-30);
    private DateTime _customEndDate = DateTime.Now;

    private ReportIntervalEnum _selectedIntervalType
    {
        // When no interval is stored yet, the selector shows ThisYear.
        get => State.GetSelectedInterval("global")?.Type ?? ReportIntervalEnum.ThisYear;
        set
        {
            // Custom leaves the stored interval unchanged until ConfirmCustomInterval runs.
            if (value == ReportIntervalEnum.Custom)
            {
                _showCustomDatePicker = true;
                return;
            }
            _showCustomDatePicker = false;
            var selected = State.ReportIntervals?.FirstOrDefault(i => i.Type == value);
            // If the interval list is null or has no entry of this type, nothing is stored or
            // saved.
            if (selected != null)
            {
                State.SetSelectedInterval("global", selected);
                // The save is not awaited, so the setter returns before it finishes.
                _ = State.SavePreferencesAsync();
            }
        }
    }

    private void ConfirmCustomInterval()
    {
        State.SetSelectedInterval("global", new ReportInterval
        {
            Type = ReportIntervalEnum.Custom,
            FromDate = _customStartDate,
            ToDate = _customEndDate
        });
        _showCustomDatePicker = false;
        _ = State.SavePreferencesAsync();
    }
}
