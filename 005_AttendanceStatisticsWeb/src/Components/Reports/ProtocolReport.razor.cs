/*
 * Renders a printable attendance protocol: a header with the activity, selected period and print
 * time, a colour legend, and one table per week with a row per student and a column per day. On
 * each parameter change OnParametersSetAsync casts Data to a list of ProtocolRow, buckets the rows
 * into lessonsByWeek under a year*100+week key, and pads each week with empty rows for weekdays
 * that have no lessons. BuildRenderTree then walks lessonsByWeek in ascending key order, so weeks
 * come out chronologically. It colours each lesson with AbsenceSettingsExtension.GetColorForStatus
 * through the injected StateManager.
 */
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ELDANOR.Common.Absence;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Components.Reports
{
    public class ProtocolReport : ComponentBase
    {
        /// <summary>
        /// Keys are year*100+week, for example 202403, and the SortedDictionary keeps them
        /// ascending. The dictionary is rebuilt from scratch on every parameter set that has
        /// non-null Data.
        /// </summary>
        private SortedDictionary<int, List<ProtocolRow>> lessonsByWeek;
        /// <summary>
        /// Read from State on every access, so the period header shows whichever interval is
        /// selected under the "global" key at render time.
        /// </summary>
        public ReportInterval interval => State.GetSelectedIntervalOrDefault("global");

        /// <summary>
        /// Only a List&lt;ProtocolRow&gt; is used; any other type leaves activityDetails null, and
        /// then no weekly tables are rendered.
        /// </summary>
        [Parameter] public object Data { get; set; }
        /// <summary>
        /// When null, the activity line is omitted; otherwise its Description is shown, falling
        /// back to ActivityCode when Description is null.
        /// </summary>
        [Parameter] public ActivityDetails AdditionalData { get; set; }

        /// <summary>
        /// Holds Data cast to the row list; its null check in BuildRenderTree decides whether the
        /// weekly tables are drawn.
        /// </summary>
        private List<ProtocolRow> activityDetails { get; set; }

        /// <summary>
        /// Copy of State.SiteSettings, or an empty UserInfoResponse if that is null, taken in
        /// OnParametersSetAsync and used only for the weekend flag; rendering reads
        /// State.SiteSettings directly.
        /// </summary>
        private UserInfoResponse settings;

        /// <summary>
        /// Builds the markup by hand with constant sequence numbers so Blazor's diff can match
        /// output between renders; inside loops every iteration reuses the same numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ReportPanel>(0);
            builder.AddComponentParameter(1, "Title", Localizer["ProtocolReport"]);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                if (AdditionalData != null)
                {
                    content.OpenElement(3, "span");
                    content.AddContent(4, Localizer["Activity"]);
                    content.AddContent(5, ": ");
                    content.AddContent(6, AdditionalData?.Description ?? AdditionalData?.ActivityCode);
                    content.CloseElement();
                }

                content.OpenElement(7, "div");
                content.AddAttribute(8, "class", "h4_print");
                content.AddContent(9, Localizer["Period"]);
                content.AddContent(10, ": ");
                content.AddContent(11, interval.FromDate.ToString("dd-MM-yyyy"));
                content.AddContent(12, " - ");
                content.AddContent(13, interval.ToDate.ToString("dd-MM-yyyy"));
                content.CloseElement();

                content.OpenElement(14, "div");
                content.AddAttribute(15, "class", "h4_print");
                content.AddContent(16, Localizer["Printed"]);
                content.AddContent(17, ": ");
                // Uses the local clock at render time, so the printed stamp changes on every
                // re-render.
                content.AddContent(18, DateTime.Now.ToString("dd-MM-yyyy HH:mm"));
                content.CloseElement();

                content.OpenElement(19, "div");
                content.AddAttribute(20, "class", "print-legend-wrapper");
                content.OpenElement(21, "div");
                content.AddAttribute(22, "class", "report-legend");

                content.OpenElement(23, "div");
                content.AddAttribute(24, "class", "report-legend-item");
                content.OpenElement(25, "div");
                content.AddAttribute(26, "class", "report-legend-color");
                // Attended always appears in the legend; the next three entries appear only when
                // their site setting is switched on.
                content.AddAttribute(27, "style", "background-color:" + AbsenceSettingsExtension.GetColorForStatus(State, AbsenceCodes.Attended));
                content.CloseElement();
                content.OpenElement(28, "span");
                content.AddContent(29, " = ");
                content.AddContent(30, State.SiteSettings.languageSettings.PresentLabel);
                content.CloseElement();
                content.CloseElement();

                if (State.SiteSettings.webSiteSettings.Absence_ShowLate)
                {
                    content.OpenElement(31, "div");
                    content.AddAttribute(32, "class", "report-legend-item");
                    content.OpenElement(33, "div");
                    content.AddAttribute(34, "class", "report-legend-color");
                    content.AddAttribute(35, "style", "background-color:" + AbsenceSettingsExtension.GetColorForStatus(State, AbsenceCodes.TooLate));
                    content.CloseElement();
                    content.OpenElement(36, "span");
                    content.AddContent(37, " = ");
                    content.AddContent(38, State.SiteSettings.languageSettings.LateLabel);
                    content.CloseElement();
                    content.CloseElement();
                }

                if (State.SiteSettings.webSiteSettings.Absence_ShowLegal)
                {
                    content.OpenElement(39, "div");
                    content.AddAttribute(40, "class", "report-legend-item");
                    content.OpenElement(41, "div");
                    content.AddAttribute(42, "class", "report-legend-color");
                    content.AddAttribute(43, "style", "background-color:" + AbsenceSettingsExtension.GetColorForStatus(State, AbsenceCodes.ApprovedAbsence));
                    content.CloseElement();
                    content.OpenElement(44, "span");
                    content.AddContent(45, " = ");
                    content.AddContent(46, State.SiteSettings.languageSettings.LegalLabel);
                    content.CloseElement();
                    content.CloseElement();
                }

                if (State.SiteSettings.webSiteSettings.Absence_ShowIllegal)
                {
                    content.OpenElement(47, "div");
                    content.AddAttribute(48, "class", "report-legend-item");
                    content.OpenElement(49, "div");
                    content.AddAttribute(50, "class", "report-legend-color");
                    content.AddAttribute(51, "style", "background-color:" + AbsenceSettingsExtension.GetColorForStatus(State, AbsenceCodes.IllegalAbsence));
                    content.CloseElement();
                    content.OpenElement(52, "span");
                    content.AddContent(53, " = ");
                    content.AddContent(54, State.SiteSettings.languageSettings.IllegalLabel);
                    content.CloseElement();
                    content.CloseElement();
                }

                content.OpenElement(55, "div");
                content.AddAttribute(56, "class", "report-legend-item");
                // The no-lesson swatch gets its look from its CSS class alone, not from
                // GetColorForStatus.
                content.AddMarkupContent(57, "<div class=\"report-legend-color no-lesson\"></div>");
                content.OpenElement(58, "span");
                content.AddContent(59, Localizer["NoLesson"]);
                content.CloseElement();
                content.CloseElement();

                content.CloseElement();
                content.CloseElement();

                // Checking activityDetails also guards lessonsByWeek: both stay null until Data
                // first arrives, and a non-list Data leaves activityDetails null, so the loop
                // never reads a null dictionary.
                if (activityDetails != null)
                {
                    foreach (var week in lessonsByWeek)
                    {
                        content.OpenElement(60, "th");
                        // The colspan is the number of rows in the week, padding rows included,
                        // not the number of day columns.
                        content.AddAttribute(61, "colspan", week.Value.Count);
                        content.AddAttribute(62, "class", "week-header");
                        content.AddContent(63, Localizer["WeekNumber"]);
                        content.AddContent(64, " ");
                        // The key is year*100+week, so % 100 gives the week: 202053 gives 53. The
                        // year comes from the week's earliest row. For 2021-01-01, filed under
                        // 202053, the label shows 2021.
                        content.AddContent(65, week.Key % 100);
                        content.AddContent(66, " - ");
                        content.AddContent(67, week.Value.First().startDate.ToString("yyyy"));
                        content.CloseElement();

                        content.OpenElement(68, "div");
                        content.AddAttribute(69, "class", "table-scroll-wrapper");
                        content.OpenElement(70, "table");
                        content.AddAttribute(71, "class", "protocol-table");

                        content.OpenElement(72, "thead");
                        content.OpenElement(73, "tr");
                        content.OpenElement(74, "th");
                        content.AddAttribute(75, "class", "text-end");
                        content.AddContent(76, Localizer["CPR"]);
                        content.CloseElement();
                        content.OpenElement(77, "th");
                        content.AddAttribute(78, "class", "text-end");
                        content.AddContent(79, Localizer["Name"]);
                        content.CloseElement();
                        content.OpenElement(80, "th");
                        content.AddAttribute(81, "class", "text-end");
                        content.AddContent(82, Localizer["LeftSchool"]);
                        content.CloseElement();
                        // Day columns are every distinct date in the week, sorted, padding days
                        // included; the cell loop below walks the same sequence so the cells line
                        // up under their headers.
                        foreach (var date in week.Value.Select(x => x.startDate).Distinct().Order())
                        {
                            content.OpenElement(83, "th");
                            content.AddContent(84, date.ToString("dddd dd/MM"));
                            content.CloseElement();
                        }
                        content.CloseElement();
                        content.CloseElement();

                        content.OpenElement(85, "tbody");
                        // Sorting by name before grouping orders the groups by each login's first
                        // row in name order. The group of padding rows, whose login is null, is
                        // skipped below.
                        foreach (var student in week.Value.OrderBy(s => s.studentname).GroupBy(x => x.login))
                        {
                            // Padding rows carry no login, so this drops them; any real row with a
                            // null login is dropped the same way.
                            if (student.First().login == null)
                                continue;

                            content.OpenElement(86, "tr");
                            content.OpenElement(87, "td");
                            content.AddAttribute(88, "class", "student-name");
                            // CPR and name are taken from the student's first row in name order.
                            content.AddContent(89, student.First().cpr);
                            content.CloseElement();
                            content.OpenElement(90, "td");
                            content.AddAttribute(91, "class", "student-name");
                            content.AddContent(92, student.First().studentname);
                            content.CloseElement();
                            // The left-school column shows the same fixed text for every student.
                            content.AddMarkupContent(93, "<td class=\"student-name\">Nej</td>");

                            foreach (var day in week.Value.Select(x => x.startDate).Distinct().Order())
                            {
                                content.OpenElement(94, "td");
                                // Numbering restarts at 1 in each cell. A day with three lessons
                                // shows 1, 2, 3 in list order, which is startDate order because
                                // rows were inserted sorted.
                                var lessonNumber = 1;
                                // Matches on exact DateTime equality of startDate. Distinct
                                // removes repeats as ProtocolRow's equality defines them.
                                foreach (var lesson in week.Value.Where(x => x.login == student.First().login && x.startDate == day).Distinct())
                                {
                                    content.OpenElement(95, "span");
                                    content.AddAttribute(96, "class", "report-legend-color");
                                    // Each numbered swatch takes its lesson's status colour; a day
                                    // with no lessons for this student yields an empty cell.
                                    content.AddAttribute(97, "style", "color:white; background-color:" + AbsenceSettingsExtension.GetColorForStatus(State, lesson.status));
                                    content.AddContent(98, lessonNumber);
                                    content.CloseElement();
                                    lessonNumber++;
                                }
                                content.CloseElement();
                            }
                            content.CloseElement();
                        }
                        content.CloseElement();

                        content.CloseElement();
                        content.CloseElement();
                        // Emitted after every week's table, the last one included.
                        content.AddMarkupContent(99, "<div class=\"page-break\"></div>");
                    }
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Returns early on null Data, which keeps lessonsByWeek and activityDetails from the
        /// previous parameters.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (Data == null)
                return;

            settings = State.SiteSettings ?? new UserInfoResponse();

            // Reset before the cast, so a non-list Data ends with an empty dictionary and a null
            // activityDetails.
            lessonsByWeek = new SortedDictionary<int, List<ProtocolRow>>();
            activityDetails = Data as List<ProtocolRow>; 

            if (activityDetails == null)
                return;


            // Rows are inserted in startDate order, so each week's list begins with its earliest
            // row. Rendering relies on that for the year label and for lesson numbering.
            foreach (var lesson in activityDetails.OrderBy(l => l.startDate))
            {
                var weekNumber = GetIso8601WeekNumber(lesson.startDate);
                // January dates in week 52 or 53 belong to the previous year's last week. Example:
                // 2021-01-01 gives week 53, so the key is 2020*100+53 = 202053, while 2021-01-04
                // gives week 1 and key 202101.
                var week = (lesson.startDate.Month == 1 && weekNumber >= 52 ? lesson.startDate.Year - 1 : lesson.startDate.Year) * 100 + weekNumber;
                if (!lessonsByWeek.ContainsKey(week))
                {
                    lessonsByWeek[week] = new List<ProtocolRow>();
                }
                lessonsByWeek[week].Add(lesson);
            }
            foreach (KeyValuePair<int, List<ProtocolRow>> row in lessonsByWeek)
            {
                // This is a lazy query over row.Value, so each Contains below re-enumerates the
                // list and sees padding days added earlier in this loop.
                var weeks = row.Value.Select(x => x.startDate).Distinct().Order();
                var firstDate = weeks.First();
                var weekDay = (int)firstDate.DayOfWeek; // Sonntag = 0, Montag = 1, ..., Samstag = 6
                // Subtracting the DayOfWeek value steps back to the Sunday on or before firstDate.
                var monday = firstDate.AddDays(-1 * weekDay);

                // System.DayOfWeek liefert Sonntag = 0, Montag = 1, ..., Samstag = 6
                var checkMonday = monday.AddDays(1);
                // Example: Wednesday 2024-01-10 has weekDay 3, giving Sunday the 7th and Monday
                // the 8th. Sunday 2024-01-14 has weekDay 0, so the shift gives the 15th, and
                // stepping back 7 gives the 8th, the Monday that starts the week used by the key.
                if (weekDay == 0)
                {
                    checkMonday = checkMonday.AddDays(-7);
                }

                // Covers five weekdays unless AbsenceShowWeekends converts to true; a null setting
                // or null webSiteSettings converts to false. Generated days keep firstDate's time
                // of day, and Contains compares exact DateTime values.
                foreach (var day in Enumerable.Range(0, Convert.ToBoolean(settings.webSiteSettings?.AbsenceShowWeekends) ? 7 : 5).Select(days => checkMonday.AddDays(days)).ToList())
                {
                    if (!weeks.Contains(day))
                    {
                        // Padding rows set only startDate, so they add a day column but no student
                        // row and no lesson swatch.
                        lessonsByWeek[row.Key].Add(new ProtocolRow() { startDate = day });
                    }
                }
            }
        }

        /// <summary>
        /// Weeks start on Monday, and week 1 is the first week with at least four days in the new
        /// year. January days before it get 52 or 53, which the key in OnParametersSetAsync moves
        /// to the previous year.
        /// </summary>
        static int GetIso8601WeekNumber(DateTime date)
        {
            return System.Globalization.CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(
                date,
                System.Globalization.CalendarWeekRule.FirstFourDayWeek,
                DayOfWeek.Monday);
        }

        /// <summary>
        /// Supplies the site settings, the selected interval and the status colours used throughout
        /// rendering.
        /// </summary>
        [Inject]
        private StateManager State { get; set; }

        /// <summary>
        /// Resolves the report's labels by key.
        /// </summary>
        [Inject]
        private TranslationService Localizer { get; set; }
    }
}
