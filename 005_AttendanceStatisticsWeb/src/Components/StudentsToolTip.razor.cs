using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using ELDANOR.Data.Models.Absence;

#nullable enable

namespace AttendanceStatistics.Web.Components;

/// <summary>
/// Component for displaying student notes in a tooltip with fetch-on-demand caching.
/// Handles async loading, concurrency control, and note display.
/// </summary>
public partial class StudentsToolTip : ComponentBase
{
    #region Public Properties
	[Inject] 
	private NotificationManager Notify { get; set; } = default!;
	[Inject]
	private AbsenceApiService Api { get; set; } = default!;

	[Inject]
    private StateManager State { get; set; } = default!;

	[Inject] 
	private TranslationService Localizer { get; set; } = default!;

	[Inject] 
	private NavigationManager Navigation { get; set; } = default!;


    #endregion
    #region Parameters

    /// <summary>
    /// The student whose notes are being displayed.
    /// </summary>
    [Parameter]
    public AbsenceData Student { get; set; } = default!;

    /// <summary>
    /// Cache of student notes, keyed by SLI_ID.
    /// </summary>
    [Parameter]
    public Dictionary<int, List<NewNote>> _tooltipNotesCache { get; set; } = default!;

    /// <summary>
    /// Set of SLI_IDs that are currently loading notes.
    /// </summary>
    [Parameter]
    public HashSet<int> _tooltipNotesLoading { get; set; } = default!;

    #endregion
    #region Component Lifecycle

    /// <summary>
    /// Load notes for this student when parameter changes.
    /// Only fetches if not already cached or loading.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Skip if already cached or loading
        if (_tooltipNotesCache.ContainsKey(Student.SLI_ID) || 
            _tooltipNotesLoading.Contains(Student.SLI_ID))
        {
            // Both collections come in as parameters, so entries written here are seen by every
            // holder of the same instances. This check stops a second request for an SLI_ID
            // already cached or in flight.
            return;
        }
                // Mark as loading
        _tooltipNotesLoading.Add(Student.SLI_ID);

        // The loading entry is added before the first await. The finally block removes it on
        // success or failure, so the ID is never left marked as loading.
        try
        {
            // Fetch notes for current report interval (matching student report window)
            var selectedInterval = State.GetSelectedIntervalOrDefault("global");
            // The cache key is SLI_ID only, not the interval. Notes cached under one "global"
            // interval are reused after that interval changes.
            _tooltipNotesCache[Student.SLI_ID] = await Api.GetStudentNotesForTooltipAsync(Student.SLI_ID, selectedInterval.FromDate, selectedInterval.ToDate);
        }
        catch (Exception ex)
        {
            // On error, store empty list to prevent re-fetch
            _tooltipNotesCache[Student.SLI_ID] = new List<NewNote>();
            // The empty list stored above stays cached, so a failed fetch is not retried for this
            // SLI_ID while the cache lives.
            Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
        }
        finally
        {
            // Always remove from loading set
            _tooltipNotesLoading.Remove(Student.SLI_ID);
        }
    }

    #endregion
}
