/*
 * Fetches the data for one printable report, renders it to an HTML string with the matching report
 * component, and hands that string to a browser-side print function. NavigateToReport unescapes
 * the report's search object and reads the interval stored under "global". It then calls the API
 * method chosen by the report key with that interval's from and to dates. The result becomes the
 * "Data" parameter of Renderer.RenderComponent, with some report kinds also getting
 * "AdditionalData". Any failure in fetching, rendering or the script call becomes an error
 * notification, and the component re-renders either way.
 */
using AttendanceStatistics.Web.Components.Reports;
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Helpers;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using ELDANOR.Data.Models.Absence;
using ELDANOR.Data.Models.Absence.Tendency;

namespace AttendanceStatistics.Web.Components.Panels;

public partial class PrintPanel : ComponentBase
{
    /// <summary>
    /// Defaults to an empty list, so the panel never holds a null report list.
    /// </summary>
    [Parameter] public List<PrintableReport> Reports { get; set; } = new();
    [Inject] TranslationService Localizer { get; set; } = null!;
    [Inject] IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] AbsenceApiService Api { get; set; } = null!;
    [Inject] StateManager State { get; set; } = null!;
    [Inject] NotificationManager Notifications { get; set; } = null!;
    [Inject] BlazorRenderer Renderer { get; set; } = null!;

    /// <summary>
    /// printReport is not inspected here; it is forwarded unchanged as the second argument of the
    /// script call.
    /// </summary>
    async Task NavigateToReport(PrintableReport report, bool printReport)
    {
        // The search object is URI-unescaped before use, so "Class%201A" becomes "Class 1A" before
        // it is sent to the API.
        var objectName = Uri.UnescapeDataString(report.SearchObject);
        var selectedInterval = State.GetSelectedIntervalOrDefault("global");

        // If the report key matches no case, markup stays empty and that empty string is still
        // passed to the script.
        string markup = "";

        try
        {
            switch (report.ReportKey)
            {
                case ReportKey.TeacherAbsence:
                    {
                        // Only this case and the course activities case pass State.OnlyActive.
                        // This call also passes a literal true whose meaning is defined by the API
                        // method.
                        var data = await Api.GetTeacherAbsenceAsync(objectName, selectedInterval.FromDate, selectedInterval.ToDate, State.OnlyActive, true);
                        // The dictionary keys must match parameter names on the report component.
                        // The render is awaited, so markup holds finished HTML before the switch
                        // exits.
                        markup = await Renderer.RenderComponent<TeacherAbsenceReport>(new Dictionary<string, object?>()
                        {
                            {"Data", data }
                        });
                        break;
                    }

                case ReportKey.ContactTeacherAbsence:
                    {
                        var data = await Api.GetContactTeacherAbsenceReportAsync(objectName, selectedInterval.FromDate, selectedInterval.ToDate);

                        markup = await Renderer.RenderComponent<ContactTeacherAbsenceReport>(new Dictionary<string, object?>()
                        {
                            {"Data", data }
                        });
                        break;
                    }

                case ReportKey.StudentsActivity:
                    {
                        var data = await Api.GetActivityInfoAsync(objectName, selectedInterval.FromDate, selectedInterval.ToDate);

                        markup = await Renderer.RenderComponent<StudentsActivityReport>(new Dictionary<string, object?>()
                        {
                            {"Data", data }
                        });
                        break;
                    }

                case ReportKey.CourseDetailsReport:
                    {
                        var data = await Api.GetCourseDetailsReportAsync(objectName, selectedInterval.FromDate, selectedInterval.ToDate);

                        // This case, the protocol, student absence summary and student course
                        // future cases also pass report.AdditionalData to the component unchanged.
                        markup = await Renderer.RenderComponent<CourseDetailsReport>(new Dictionary<string, object?>()
                        {
                            {"Data", data },
                            {"AdditionalData", report.AdditionalData }
                        });
                        break;
                    }

                case ReportKey.ActivityProtocol:
                    {
                        var data = await Api.GetActivityProtocolAsync(objectName, selectedInterval.FromDate, selectedInterval.ToDate);

                        markup = await Renderer.RenderComponent<ProtocolReport>(new Dictionary<string, object?>()
                        {
                            {"Data", data },
                            {"AdditionalData", report.AdditionalData }
                        });
                        break;
                    }

                case ReportKey.CourseActivitiesReport:
                    {
                        var data = await Api.GetCourseActivitiesReportAsync(objectName, selectedInterval.FromDate, selectedInterval.ToDate, State.OnlyActive);

                        markup = await Renderer.RenderComponent<CourseActivityReport>(new Dictionary<string, object?>()
                        {
                            {"Data", data }
                        });

                        break;
                    }
                case ReportKey.StudentAbsenceSummary:
                    {
                        var data = await Api.GetStudentTendencyAsync(objectName, selectedInterval.FromDate, selectedInterval.ToDate);

                        markup = await Renderer.RenderComponent<StudentAbsenceSummaryReport>(new Dictionary<string, object?>()
                        {
                            {"Data", data },
                            {"AdditionalData", report.AdditionalData }
                        });
                        break;
                    }

                case ReportKey.StudentCourseFuture:
                    {
                        var data = await Api.GetStudentCourseFutureAsync(objectName, selectedInterval.FromDate, selectedInterval.ToDate);

                        markup = await Renderer.RenderComponent<StudentCourseFutureReport>(new Dictionary<string, object?>()
                        {
                            {"Data", data },
                            {"AdditionalData", report.AdditionalData }
                        });
                        break;
                    }
            }

            // Runs after the switch whatever the key was, calling the JavaScript function
            // "PRINT.print" with the HTML and the flag. Exceptions from this call are caught as
            // well.
            await JSRuntime.InvokeVoidAsync("PRINT.print", markup, printReport);
        }
        catch(Exception ex)
        {
            // Errors from the API, the renderer or the script all end here. The method does not
            // rethrow, so callers never see the exception.
            Notifications.ShowErrorNotification("Failed to load report data", ex);
        }
        finally
        {
            // Placed in finally so the panel re-renders after both success and failure.
            StateHasChanged();
        }
    }
}
