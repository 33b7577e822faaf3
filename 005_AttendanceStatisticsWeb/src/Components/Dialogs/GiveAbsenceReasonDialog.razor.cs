/*
 * Shows a dialog where a user enters a student's reason for a selected absence event and can apply
 * it to the whole day. The parent supplies visibility, the absence list and the selected event.
 * Saving sends the reason through the absence API with the current user's identifiers, writes it
 * into the in-memory events so the parent can re-render without reloading, and then raises
 * OnReasonGiven. Each parameter update recomputes the header text and, while the reason is blank,
 * asks for focus on the text area, which the next render carries out.
 */
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;
using ELDANOR.Data.Models;
using ELDANOR.Data.Models.Absence;
using Student = AttendanceStatistics.Web.Models.Student;

namespace AttendanceStatistics.Web.Components.Dialogs;

public partial class GiveAbsenceReasonDialog : ComponentBase
{
    [Inject] private TranslationService Localizer { get; set; } = null!;
    [Inject] private UserAccessManager UserAccess { get; set; } = null!;
    [Inject] private AbsenceApiService Api { get; set; } = null!;

    private bool giveAllDay = false;

    [Parameter] public bool IsVisible { get; set; }
    [Parameter] public Student Student { get; set; } = null!;
    [Parameter] public List<AbsenceEvent> AbsenceList { get; set; } = null!;
    [Parameter] public AbsenceEvent selectedAbsence { get; set; } = null!;
    [Parameter] public EventCallback OnReasonGiven { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    string reasonText = string.Empty;
    string EventDescription { get; set; } = string.Empty;
    /// <summary>
    /// Runs when the dialog's own visibility changes; closing clears the typed reason and the
    /// all-day flag so the next opening starts blank.
    /// </summary>
    private async Task HandleVisibleChanged(bool visible)
    {
        IsVisible = visible;
        if (!visible)
        {
            reasonText = string.Empty;
            giveAllDay = false;
        }
    }
    private bool isSaving = false;

    protected override void OnParametersSet()
    {
        // Update the event description whenever the dialog parameters change
        EventDescription = GetEventDescription();
        
        // If dialog becomes visible, focus the text area
        if (IsVisible && string.IsNullOrWhiteSpace(reasonText))
        {
            reasonText = string.Empty;
            giveAllDay = false;
            _shouldFocus = true;
        }
    }

    /// <summary>
    /// Sets the flag to focus the textarea after render.
    /// </summary>
    private bool _shouldFocus = false;
    private TelerikTextArea _reasonTextAreaRef = null!;
    #region Reference Methods

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The reference is null until the text area has rendered, so the flag stays set until a
        // render where it exists. After one attempt the flag is cleared, whether or not focus
        // succeeded.
        if (_shouldFocus && IsVisible && _reasonTextAreaRef != null)
        {
            try
            {
                await _reasonTextAreaRef.FocusAsync();
            }
            catch
            {
                // Ignore focus errors if element not yet available
            }
            _shouldFocus = false;
        }
    }

    #endregion Reference Methods

    /// <summary>
    /// Handles the save button click event.
    /// </summary>
    private async Task OnSaveClick()
    {
        // A blank or whitespace-only reason saves nothing and leaves the dialog open.
        if (string.IsNullOrWhiteSpace(reasonText))
        {
            return;
        }

        isSaving = true;

        // If the API call throws, the exception escapes after isSaving is reset, the local records
        // stay unchanged and OnReasonGiven is not raised.
        try
        {
            await Api.GiveAbsenceReasonAsync(
                UserAccess.UserVariablesObject.SLI_ID,
                UserAccess.UserVariablesObject.UserName,
                reasonText,
                selectedAbsence.EventId,
                selectedAbsence.ServerId,
                giveAllDay);

            // Update the local absence record
            selectedAbsence.StudentReason = reasonText;

            // If "give all day" is checked, update all events from the same day
            if (giveAllDay)
            {
                // Matches on exact StartDate equality and includes the selected event itself.
                foreach (var absence in AbsenceList.Where(x=>x.StartDate == selectedAbsence.StartDate))
                {
                    absence.StudentReason = reasonText;
                }
            }

            reasonText = string.Empty;
            giveAllDay = false;
        }
        finally
        {
            isSaving = false;
        }

        await OnReasonGiven.InvokeAsync();
    }

    private string GetEventDescription()
    {
        if (selectedAbsence == null) return "";

        var dateStr = selectedAbsence.StartDate.ToString("yyyy-MM-dd");
        var activityName = selectedAbsence.ActivityDisplayName ?? "";
        var timeRange = $" ({selectedAbsence.StartTime} - {selectedAbsence.EndTime})";

        return $"{dateStr} - {activityName}{timeRange}";
    }

    /// <summary>
    /// Handles the cancel button click event.
    /// </summary>
    private async Task OnCancelClick()
    {
        reasonText = string.Empty;
        giveAllDay = false;
        IsVisible = false;
        await OnCancel.InvokeAsync();
    }
}
