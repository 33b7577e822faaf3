/*
 * Sorts the absence records passed in by the parent from highest to lowest absence percentage, and
 * reads the report interval from the shared "global" selection.
 */
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Managers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Components.Reports;

public partial class TeacherAbsenceReport
{
    [Parameter] public object Data { get; set; }
    [Inject] private UserAccessManager UserAccess { get; set; }
    [Inject] private StateManager State { get; set; }
    [Inject] private TranslationService Localizer { get; set; }
    private List<AbsenceData> students { get; set; }
    public ReportInterval interval => State.GetSelectedIntervalOrDefault("global");

    protected override async Task OnParametersSetAsync()
    {
        // A null Data leaves the previously sorted list in place.
        if (Data == null) return;

        // Any other type yields null, and the null-conditional below then keeps students null
        // instead of throwing.
        students = Data as List<AbsenceData>;
        students = students?.OrderByDescending(s => s.AbsencePercent).ToList();
    }
}
