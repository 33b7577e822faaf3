/*
 * Backs a popup that either adds the bound student to monitoring or, in remove mode, raises a
 * confirmation flag before removal through the absence API. Adding first checks for a reason and
 * at least one monitoring type, then sends the form fields to the API. On success either path
 * updates the student's monitored flag, shows a notification, closes the popup and invokes
 * HandleUpdate. On failure it shows an error and leaves the popup and form as they are.
 */
using Microsoft.AspNetCore.Components;

namespace AttendanceStatistics.Web.Components.Popups;

public partial class WatchPopup : ComponentBase
{
    [Parameter] public Models.Student? student { get; set; }
    [Parameter] public bool IsVisible { get; set; }
    [Parameter] public EventCallback<bool> IsVisibleChanged { get; set; }
    [Parameter] public string? CurrentGroupId { get; set; }
    [Parameter] public bool IsAddingWatch { get; set; } = true; // true for add, false for remove
    [Parameter] public EventCallback<Action> HandleUpdate { get; set; }

    [Inject] private Localization.TranslationService Localizer { get; set; } = default!;
    [Inject] private Managers.NotificationManager Notify { get; set; } = default!;
    [Inject] private Services.AbsenceApiService Api { get; set; } = default!;

    private string? _watchReason;
    private bool _tooLate;
    private bool _illegal;
    private bool _legal;
    private bool _wantEmail;
    private bool _wantSms;
    private bool _showRemoveConfirm;
    private bool _isAbsenceLimit;
    private double? _absenceLimitPercent;
    private DateTime? _absenceLimitFrom;
    private DateTime? _absenceLimitTo;

    /// <summary>
    /// True when at least one of the three absence kinds is ticked; the add request is blocked
    /// otherwise.
    /// </summary>
    private bool HasSelectedMonitoringType => _tooLate || _illegal || _legal;

    private async Task HandleAction()
    {
        if (IsAddingWatch)
        {
            await HandleAddWatch();
        }
        else
        {
            // Removal does not call the API here; it only sets the confirmation flag.
            _showRemoveConfirm = true;
        }
    }

    private async Task HandleAddWatch()
    {
        // The reason is checked before the monitoring type, so a form missing both warns only
        // about the reason.
        if (string.IsNullOrWhiteSpace(_watchReason))
        {
            Notify.ShowWarningNotification(Localizer["PleaseEnterReason"]);
            return;
        }

        if (!HasSelectedMonitoringType)
        {
            Notify.ShowWarningNotification(Localizer["PleaseSelectMonitoringType"]);
            return;
        }

        try
        {
            // The percentage is truncated toward zero, so 12.9 is sent as 12, and no value is sent
            // as 0.
            var limitPercent = _absenceLimitPercent.HasValue ? (int)_absenceLimitPercent.Value : 0;

            await Api.AddToMonitoringAsync(
                student!.CurrentSLI_ID,
                _watchReason,
                _wantEmail,
                _wantSms,
                _tooLate,
                _legal,
                _illegal,
                null,
                _isAbsenceLimit,
                limitPercent,
                _absenceLimitFrom,
                _absenceLimitTo);

            // The flag changes only after the API call has returned without throwing.
            student.IsMonitored = true;
            Notify.ShowSuccessNotification(Localizer["StudentAddedToMonitoring"]);
            await ClosePopup();
            await HandleUpdate.InvokeAsync();
        }
        catch (Exception ex)
        {
            Notify.ShowErrorNotification(Localizer["ErrorAddingToMonitoring"], ex);
        }
    }

    private async Task HandleRemoveWatch()
    {
        try
        {
            await Api.RemoveFromMonitoringAsync(student!.CurrentSLI_ID);
            student.IsMonitored = false;
            Notify.ShowSuccessNotification(Localizer["StudentRemovedFromMonitoring"]);
            await ClosePopup();
            await HandleUpdate.InvokeAsync();
        }
        catch (Exception ex)
        {
            Notify.ShowErrorNotification(Localizer["ErrorRemovingFromMonitoring"], ex);
        }
    }

    /// <summary>
    /// Closing reports false through IsVisibleChanged for two-way binding, then clears the fields
    /// so the next opening starts empty.
    /// </summary>
    private async Task ClosePopup()
    {
        IsVisible = false;
        await IsVisibleChanged.InvokeAsync(false);
        ResetForm();
    }

    private void ResetForm()
    {
        _watchReason = null;
        _tooLate = false;
        _illegal = false;
        _legal = false;
        _wantEmail = false;
        _wantSms = false;
        _isAbsenceLimit = false;
        _absenceLimitPercent = null;
        _absenceLimitFrom = null;
        _absenceLimitTo = null;
    }
}
