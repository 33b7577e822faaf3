/*
 * Code-behind for a dialog that exports data for one institute to CSV and lists previously
 * exported files. Whenever parameters are set while the dialog is visible, it loads institutes and
 * the exported-file list concurrently, and defaults the selection to the first institute. Export
 * sends the date range, the selected institute name and the categories text, then refreshes the
 * file list if records were written. Visibility changes are pushed back to the parent through
 * IsVisibleChanged.
 */
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using ELDANOR.Data.Models.Absence;
using ELDANOR.Data.Models.Common;

namespace AttendanceStatistics.Web.Components.Dialogs;

public partial class CsvExportDialog
{
    [Inject] private TranslationService Localizer { get; set; } = default!;
    [Inject] private AbsenceApiService Api { get; set; } = default!;

    /// <summary>
    /// Controls the visibility of the dialog. Two-way bindable with Visible property.
    /// </summary>
    [Parameter]
    public bool IsVisible { get; set; }

    /// <summary>
    /// Event callback fired when the dialog visibility changes.
    /// </summary>
    [Parameter]
    public EventCallback<bool> IsVisibleChanged { get; set; }

    private List<Institute> institutes = new();
    private List<ExportedFile> exportedFiles = new();
    private string selectedInstitute = string.Empty;
    private bool isExporting = false;
    
    // Export Date Range
    private DateTime fromDate = DateTime.Now.AddMonths(-1);
    /// <summary>
    /// The default range ends when the component is created and starts one month earlier, so the
    /// dates do not move while the dialog stays open.
    /// </summary>
    private DateTime toDate = DateTime.Now;
    
    // Optional reference category filter
    private string categories = string.Empty;

    /// <summary>
    /// Handles visibility changed from the TelerikWindow - syncs the two-way binding.
    /// </summary>
    private async Task HandleVisibleChanged(bool visible)
    {
        IsVisible = visible;
        await IsVisibleChanged.InvokeAsync(visible);
    }

    /// <summary>
    /// This runs on every parameter update while visible, not only on opening, so a parent
    /// re-render reloads both lists.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (IsVisible)
        {
            await LoadInitialData();
        }
    }

    private async Task LoadInitialData()
    {
        // Each loader catches its own exceptions, so a failure in one does not fault the other or
        // this await.
        await Task.WhenAll(
            LoadInstitutes(),
            LoadExportedFiles()
        );
    }

    private async Task LoadInstitutes()
    {
        try
        {
            institutes = await Api.GetInstitutesAsync();
            // An existing selection is kept across reloads, even if that institute is missing from
            // the new list.
            if (institutes.Any() && string.IsNullOrWhiteSpace(selectedInstitute))
            {
                selectedInstitute = institutes[0].InstituteName;
            }
        }
        catch (Exception)
        {
            institutes = new List<Institute>();
        }
    }

    private async Task LoadExportedFiles()
    {
        try
        {
            exportedFiles = await Api.GetExportedFileListAsync();
        }
        catch (Exception)
        {
            exportedFiles = new List<ExportedFile>();
        }
    }

    private async Task ExportData()
    {
        if (string.IsNullOrWhiteSpace(selectedInstitute))
            return;

        // The flag is cleared in finally, so it resets even when the export call throws.
        isExporting = true;

        try
        {
            var request = new CsvExportRequest
            {
                FromDate = fromDate,
                ToDate = toDate,
                EntityName = selectedInstitute,
                Categories = categories
            };


            var recordCount = await Api.ExportDataToCSVAsync(request);
            
            // Reload exported files list
            if (recordCount > 0)
            {
                await LoadExportedFiles();
            }
        }
        catch (Exception)
        {

        }
        finally
        {
            isExporting = false;
        }
    }

    private async Task CloseDialog()
    {
        IsVisible = false;
        await IsVisibleChanged.InvokeAsync(false);
    }
}
