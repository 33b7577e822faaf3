/*
 * Lets a user set two municipality access dates for a student: the searchable CV date and the
 * independent job log date. Opening the dialog copies the parent's existing dates into local
 * fields. Saving checks their order, sends them to the absence API and copies them onto the
 * Student model. It then closes through the two-way IsVisible binding and raises HandleUpdate.
 */
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;

namespace AttendanceStatistics.Web.Components.Dialogs;

public partial class MunicipalityAccessDialog : ComponentBase
{
    [Inject] private NotificationManager Notify { get; set; } = null!;
    [Inject] private AbsenceApiService Api { get; set; } = null!;
    [Inject] private TranslationService Localizer { get; set; } = null!;
    [Parameter] public bool IsVisible { get; set; }
    [Parameter] public EventCallback<bool> IsVisibleChanged { get; set; }
    [Parameter] public Student Student { get; set; } = null!;
    [Parameter] public DateTime? ExistingSearchableCvDate { get; set; }
    [Parameter] public DateTime? ExistingIndependentJobLogDate { get; set; }
    [Parameter] public EventCallback<Action> HandleUpdate { get; set; }

    private DateTime? searchableCvDate;
    private DateTime? independentJobLogDate;
    private bool isSaving = false;

    /// <summary>
    /// True only when both dates are set and the job log date is earlier, e.g. CV on the 10th and
    /// job log on the 5th. If either date is null there is no error, and a same-day pair passes.
    /// </summary>
    private bool _hasDateValidationError => 
        searchableCvDate.HasValue && independentJobLogDate.HasValue && 
        independentJobLogDate.Value < searchableCvDate.Value;

    protected override void OnParametersSet()
    {
        // Reloads the existing values on every parameter update while visible, which replaces any
        // unsaved edits.
        if (IsVisible)
        {
            // Initialize with existing values
            searchableCvDate = ExistingSearchableCvDate;
            independentJobLogDate = ExistingIndependentJobLogDate;
        }
    }

    private async Task SaveSettings()
    {
        if (_hasDateValidationError)
        {
            return;
        }
        
        isSaving = true;
        try
        {
            await Api.SaveExtendedMunicipalityAccessAsync(
                Student.CurrentSLI_ID,
                searchableCvDate,
                independentJobLogDate);
            
            // Update the student dates
            Student.SearchableCV = searchableCvDate;
            Student.IndependentUseOfJobLog = independentJobLogDate;
            
            await CloseDialog();
            await HandleUpdate.InvokeAsync();
        }
        catch (Exception ex)
        {
            Notify.ShowErrorNotification(Localizer["Error"], ex);
        }
        finally
        {
            isSaving = false;
        }
    }

    private async Task CloseDialog()
    {
        IsVisible = false;
        await IsVisibleChanged.InvokeAsync(false);
    }
}
