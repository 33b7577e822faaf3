/*
 * Code-behind for a Blazor panel that lists registered absence events for either one student or
 * one activity, and lets student users open a reason dialog for an absence. On initialization it
 * subscribes to the shared state's change event and loads once; every later state change reloads,
 * and Dispose removes the subscription. LoadData picks the query from the parameters, and a
 * version counter keeps only the newest request's result. CreateEditReason applies access and date
 * rules before showing the dialog, and the two handlers close it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ELDANOR.Common.Absence;
using ELDANOR.Data.Models;
using ELDANOR.Data.Models.Absence;
using Student = AttendanceStatistics.Web.Models.Student;
using Microsoft.AspNetCore.Components;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Services;
using Microsoft.JSInterop;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;

namespace AttendanceStatistics.Web.Components.Panels
{
    public partial class RegisteredAbsencesPanel
    {
        [Parameter]
        public Student student { get; set; }

        [Parameter]
        public string StudentId { get; set; }

        [Parameter]
        public string ActivityId { get; set; }

        [Parameter]
        public DateTime? StartDate { get; set; }

        [Parameter]
        public DateTime? EndDate { get; set; }

        [Parameter] public bool LinkName { get; set; } = true;

        [Inject] private TranslationService Localizer { get; set; }
        [Inject] private UserAccessManager UserAccess { get; set; }
        [Inject] private NotificationManager Notify { get; set; }
        [Inject] private StateManager State { get; set; }
        [Inject] private AbsenceApiService Api { get; set; }

        [Parameter]
        public bool IsCollapsible { get; set; }

        /// <summary>
        /// The reason dialog is shown while this is true; _selectedAbsence holds the event it
        /// refers to.
        /// </summary>
        private bool _showReasonDialog;
        private ELDANOR.Data.Models.Absence.AbsenceEvent _selectedAbsence;

        protected override async Task OnInitializedAsync()
        {
            State.OnChange += HandleStateChange;
            HandleStateChange();
        }

        public void Dispose()
        {
            State.OnChange -= HandleStateChange;
        }

        List<AbsenceEvent> absences;
        bool isLoading;
        /// <summary>
        /// Raised by each LoadData call so that results from requests that have since been
        /// overtaken are ignored.
        /// </summary>
        int loadVersion;
        string errorMessage;

        /// <summary>
        /// Nothing is loaded when neither a student nor an activity id is given; the returned task
        /// is not awaited, so errors are handled inside LoadData itself.
        /// </summary>
        private async void HandleStateChange()
        {
            if (string.IsNullOrWhiteSpace(StudentId) && string.IsNullOrWhiteSpace(ActivityId)) return;
            var data = LoadData();
        }

        async Task LoadData()
        {
            // Example: call A takes version 1 and call B takes version 2; if A finishes last, 1
            // differs from 2, so A neither replaces absences nor clears isLoading.
            var version = ++loadVersion;
            isLoading = true;
            errorMessage = null;
            try
            {
                List<AbsenceEvent> result;
                // An activity id takes precedence over a student id; the student path is used only
                // when no activity id is set.
                if (string.IsNullOrWhiteSpace(ActivityId))
                {
                    // The date range is resolved under a per-view key, using StartDate and EndDate
                    // as inputs.
                    var (startDate, endDate) = State.GetDateRange("StudentDetail", StartDate, EndDate);
                    result = await Api.GetStudentRegisteredAbsenceAsync(
                        StudentId, startDate, endDate);
                }
                else
                {
                    var (startDate, endDate) = State.GetDateRange("Activity", StartDate, EndDate);

                    result = await Api.GetActivityRegisteredAbsenceAsync(
                        ActivityId,
                        startDate,
                        endDate,
                        State.OnlyActive
                    );
                }
                if (version != loadVersion) return;
                // Events are sorted newest first by start date.
                absences = result.OrderByDescending(e => e.StartDate).ToList();
            }
            catch (Exception e)
            {
                Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], e);
                // On failure the previous absences list is kept and the message is stored for
                // display.
                errorMessage = e.Message;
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

        private void CreateEditReason(AbsenceEvent absence)
        {
            if (absence == null)
            {
                return;
            }

            // Only student-level users may give a reason, and only when absence settings allow it.
            if (UserAccess.UserAccessLevel != AccessLevel.Student)
            {
                return;
            }

            if (UserAccess.UserAccessLevel == AccessLevel.Student && !UserAccess.UserVariablesObject.Absence.AllowStudentsReason)
            {
                return;
            }

            // The absence is selected before the age check, so a too-old absence is still stored
            // but no dialog opens.
            _selectedAbsence = absence;

            // Example: with 7 days back, the cutoff is midnight seven days before today, and
            // earlier absences are rejected.
            if (absence.StartDate < DateTime.Now.Date.AddDays(-UserAccess.UserVariablesObject.Absence.StudentReasonDaysBack))
            {
                return;
            }

            _showReasonDialog = true;
            StateHasChanged();
        }
        private async Task HandleReasonGiven()
        {
            _showReasonDialog = false;
            _selectedAbsence = null;
            StateHasChanged();
        }

        private void HandleReasonCancel()
        {
            _showReasonDialog = false;
            _selectedAbsence = null;
        }
    }
}
