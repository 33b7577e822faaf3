/*
 * Loads one student's record through the absence API and shows it with breadcrumbs, a guardian
 * list, printable reports and a set of popups and dialogs. Both OnParametersSet and the
 * StateManager's change event go through HandleStateChange, which either redirects away or starts
 * LoadStudentData. Loads can overlap, so a shared version counter lets only the newest one write
 * its results and clear the loading flag. The popup and dialog flags all go through DisplayFalse
 * before one is set, so at most one is open at a time.
 */
using Microsoft.AspNetCore.Components;
using AttendanceStatistics.Web.Components.Popups;
using AttendanceStatistics.Web.Components.Panels;
using AttendanceStatistics.Web.Components.Dialogs;
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Services;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Extensions;
using Microsoft.JSInterop;

namespace AttendanceStatistics.Web.Pages
{
    public partial class StudentDetail
    {
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] private TranslationService Localizer { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private NotificationManager Notify { get; set; } = default!;
        [Inject] private UserAccessManager UserAccess { get; set; } = default!;
        [Inject] private StateManager State { get; set; } = default!;
        [Inject] private AbsenceApiService Api { get; set; } = default!;
        [Parameter] public string StudentId { get; set; } = "";
        [Parameter] public string? Graph { get; set; }
        private bool isLoading = true;
        private Models.Student? student;
        private bool smsPopupVisible = false;
        private bool watchPopupVisible = false;
        private bool _beAwareNoteVisible = false;
        private bool _municipalityAccessVisible = false;
        private List<Models.Guardian> Guardians { get; set; } = new();
        private List<Breadcrumb.BreadcrumbItem> _breadcrumbs = new();
        private List<PrintableReport> _studentReports = new List<PrintableReport>();
        /// <summary>
        /// Raised at the start of each load; every load keeps its own copy and stops applying
        /// results once a newer load has begun.
        /// </summary>
        private int _loadVersion;

        /// <summary>
        /// True when no Graph is given or it matches case-insensitively, e.g. Graph "absence" shows
        /// "Absence", while null or whitespace shows every graph.
        /// </summary>
        private bool Show(string graphName) => string.IsNullOrWhiteSpace(Graph) || string.Equals(Graph, graphName, StringComparison.OrdinalIgnoreCase);

        protected override async Task OnInitializedAsync()
        {
            // The subscription is removed in Dispose so the manager no longer calls into this page
            // after it is gone.
            State.OnChange += HandleStateChange;
        }

        public void Dispose()
        {
            State.OnChange -= HandleStateChange;
        }

        /// <summary>
        /// Declared async void so it can be an event handler and be called from the synchronous
        /// OnParametersSet; callers never await it, so several loads may run at once.
        /// </summary>
        private async void HandleStateChange()
        {
            // A negative access level sends the user to the root page and skips loading.
            if (UserAccess.UserAccessLevel < 0) { Navigation.NavigateTo("", forceLoad: false); return; }
            await LoadStudentData();
        }

        protected override void OnParametersSet()
        {
            // Runs on each parameter change, e.g. a new StudentId, so the page reloads for that
            // student.
            HandleStateChange();
        }

        private void SetReports()
        {
            // Each report gets the StudentId as its search object and the student just loaded as
            // extra data, so the list is rebuilt on every load.
            _studentReports = new List<PrintableReport>
            {
                new PrintableReport { ReportKey = ReportKey.StudentAbsenceSummary, NameKey = "PrintStudentAbsenceSummaryReport", DescriptionKey = "PrintStudentAbsenceSummaryReportDesc", SearchObject = StudentId, AdditionalData = student },
                new PrintableReport { ReportKey = ReportKey.StudentCourseFuture, NameKey = "PrintStudentCourseFutureReport", DescriptionKey = "PrintStudentCourseFutureReportDesc", SearchObject = StudentId, AdditionalData = student }
            };
            StateHasChanged();
        }

        private async Task LoadStudentData()
        {
            var version = ++_loadVersion;
            isLoading = true;
            try
            {
                var loaded = await Api.GetStudentInfoAsync(StudentId);
                // Example: loads 1 and 2 both run; load 1 returns with version 1 while the counter
                // is 2, so it exits without touching the page.
                if (version != _loadVersion) return;
                student = loaded;
                SetReports();
                // A second await, so the version is checked again before the result is stored on
                // the student.
                var monitored = await Api.IsStudentMonitoredAsync(student.CurrentSLI_ID);
                if (version != _loadVersion) return;
                student.IsMonitored = monitored;
                _breadcrumbs = new List<Breadcrumb.BreadcrumbItem>
                {
                    new Breadcrumb.BreadcrumbItem { Label = Localizer["Overview"], Url = "/" },
                    new Breadcrumb.BreadcrumbItem { Label = Localizer["MyStudents"], Url = "/mystudents" },
                    new Breadcrumb.BreadcrumbItem { Label = student.DisplayName ?? Localizer["Student"] }
                };

                // Rebuilt from scratch; a guardian is added when either its name or its phone is
                // non-blank.
                Guardians.Clear();
                if (!string.IsNullOrWhiteSpace(student.Guardian1_DisplayName) || !string.IsNullOrWhiteSpace(student.Guardian1_Phone))
                {
                    Guardians.Add(new Models.Guardian { Name = student.Guardian1_DisplayName, Phone = student.Guardian1_Phone });
                }
                if (!string.IsNullOrWhiteSpace(student.Guardian2_DisplayName) || !string.IsNullOrWhiteSpace(student.Guardian2_Phone))
                {
                    Guardians.Add(new Models.Guardian { Name = student.Guardian2_DisplayName, Phone = student.Guardian2_Phone });
                }
                isLoading = false;
                StateHasChanged();
            }
            catch (UnauthorizedAccessException)
            {
                Notify.ShowErrorNotification(Localizer["UnauthorizedAccess"]);
                // On an authorization failure the user is told and sent back to the student list.
                Navigation.SafeNavigateTo("mystudents");
            }
            catch (HttpRequestException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound || ex.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
            }
            catch (Exception ex)
            {
                Notify.ShowErrorNotification(Localizer["ErrorLoadingStudent"], ex);
            }
            finally
            {
                // Also runs after the early returns; only the newest load clears the flag, so a
                // superseded load cannot hide the current load's spinner.
                if (version == _loadVersion)
                {
                    isLoading = false;
                    StateHasChanged();
                }
            }
        }

        private void HandleUpdate()
        {
            // Closes whatever popup or dialog is open and re-renders.
            DisplayFalse();
            StateHasChanged();
        }

        private void ShowSmsPopup()
        {
            DisplayFalse();
            smsPopupVisible = true;
        }

        private void ShowWatchPopup()
        {
            DisplayFalse();
            watchPopupVisible = true;
        }

        private void ShowBeAwareNoteDialog()
        {
            DisplayFalse();
            _beAwareNoteVisible = true;
        }

        private void ShowMunicipalityAccessDialog()
        {
            DisplayFalse();
            _municipalityAccessVisible = true;
        }

        /// <summary>
        /// Resets all four flags, so each Show method leaves only its own one visible.
        /// </summary>
        private void DisplayFalse()
        {
            smsPopupVisible = false;
            watchPopupVisible = false;
            _beAwareNoteVisible = false;
            _municipalityAccessVisible = false;
        }

        private void GoBack()
        {
            Navigation.SafeNavigateTo("mystudents");
        }

        private async Task PrintPage()
        {
            // Opens the browser's print dialog through JS interop.
            await JSRuntime.InvokeVoidAsync("window.print");
        }
    }
}
