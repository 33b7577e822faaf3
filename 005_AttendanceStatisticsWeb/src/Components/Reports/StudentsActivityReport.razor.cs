/*
 * Code-behind for a report component that casts its untyped Data parameter to activity details and
 * reads its interval from shared State.
 */
using Microsoft.AspNetCore.Components;

namespace AttendanceStatistics.Web.Components.Reports
{
    public partial class StudentsActivityReport
    {
        [Parameter]
        public object? Data { get; set; }

        public ELDANOR.Data.Models.Absence.ReportInterval interval
        {
            get
            {
                // Evaluated on every read, so the value is never cached here.
                return State.GetSelectedIntervalOrDefault("global");
            }
        }

        private Web.Models.ActivityDetails? activityDetails { get; set; }

        protected override async Task OnParametersSetAsync()
        {
            // A null Data leaves the previous activityDetails in place.
            if (Data == null)
                return;

            // Data of any other type sets activityDetails to null.
            activityDetails = Data as Web.Models.ActivityDetails;
        }
    }
}
