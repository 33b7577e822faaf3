/*
 * Builds the data for a panel that shows absence over the globally selected date interval for a
 * student, teacher, activity, course or the whole school. It produces two series, a running
 * cumulative percentage and a per-day percentage, and can add projected end points. On
 * initialization the component subscribes to StateManager.OnChange, and each state change reruns
 * LoadData. LoadData queries AbsenceApiService, keeps the result in TendencyData and turns its day
 * events into series through the static GetDayAbsences, EventsToStats and EventsToAverages. A
 * version counter lets only the newest of overlapping loads store results and clear the loading
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using ELDANOR.Data.Models.Absence.Tendency;

namespace AttendanceStatistics.Web.Components.Panels
{
    public partial class AbsenceTendencyPanel : IDisposable
    {
        [Inject]
        private TranslationService Localizer { get; set; } = default!;
        [Inject]
        private NotificationManager Notify { get; set; } = default!;
        [Inject]
        private StateManager State { get; set; } = default!;
        [Inject]
        private AbsenceApiService Api { get; set; } = default!;

        /// <summary>
        /// Filled from the "AbsenceTrend" translation in OnInitializedAsync when left blank or
        /// whitespace.
        /// </summary>
        [Parameter]
        public string Title { get; set; }
        /// <summary>
        /// When true, LoadData also fills Bestcase, Worstcase and Trendcase from the result's
        /// Future and Trend data.
        /// </summary>
        [Parameter]
        public bool ShowFuture { get; set; }
        /// <summary>
        /// The id parameters are checked in the order StudentId, TeacherId, ActivityId, CourseId,
        /// then School, and the first non-blank one decides which API call LoadData makes.
        /// </summary>
        [Parameter]
        public string? StudentId { get; set; }
        [Parameter]
        public string? TeacherId { get; set; }
        [Parameter]
        public string? ActivityId { get; set; }
        [Parameter]
        public string? CourseId { get; set; }
        [Parameter]
        public bool School { get; set; }
        [Parameter]
        public bool ShowTrend { get; set; } = false;

        /// <summary>
        /// Holds the nameof the parameter that chose the last query, e.g. "StudentId".
        /// </summary>
        private string PersistKey { get; set; } = string.Empty;
        /// <summary>
        /// The last accepted API result; if no id or School flag is set, LoadData reprocesses this
        /// previous value instead of querying.
        /// </summary>
        private AbsenceDaysResult? TendencyData { get; set; }
        private bool IsLoading { get; set; }
        /// <summary>
        /// Value 0 and 1 are the choices that _selectedOption can hold.
        /// </summary>
        private List<Option> Options = [];
        private int _selectedOption = 0;
        private int _previousSelectedOption = 0;
        /// <summary>
        /// Incremented at the start of every LoadData call; a call whose captured number no longer
        /// matches has been superseded.
        /// </summary>
        private int _loadVersion = 0;

        /// <summary>
        /// Running series from EventsToAverages when the result has Past data, otherwise the
        /// per-day series.
        /// </summary>
        private List<DayAbsenceInfo> TotalAbsencePerDay;
        /// <summary>
        /// Each projection list holds two points: the last cumulative day and the future end date.
        /// </summary>
        private List<DayAbsenceInfo> Bestcase = [];
        private List<DayAbsenceInfo> Worstcase = [];
        private List<DayAbsenceInfo> Trendcase = [];
        private List<DayAbsenceInfo> AbsencePerDay;

        /// <summary>
        /// Options must be built before the first load, and the subscription is made before the
        /// first explicit HandleStateChange call so later state changes also reload.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            Options = [
                new() { Value=0, Text = Localizer["AbsencePercentageTooltip"], Description = Localizer["ShowingAbsencePercent"] },
                new() { Value=1, Text = Localizer["AbsencePerDay"], Description = Localizer["ShowingAbsencePerDay"] },
            ];
            if (string.IsNullOrWhiteSpace(Title)) Title = Localizer["AbsenceTrend"];
            State.OnChange += HandleStateChange;
            HandleStateChange();
        }

        /// <summary>
        /// Removes the handler so the StateManager stops reloading this component after it is
        /// disposed.
        /// </summary>
        public void Dispose() { State.OnChange -= HandleStateChange; }

        /// <summary>
        /// Starts LoadData without awaiting it, so overlapping loads are possible and are sorted
        /// out by _loadVersion.
        /// </summary>
        private async void HandleStateChange()
        {
            LoadData();
        }

        private class Option
        {
            public int Value { get; set; }
            public string Text { get; set; } = "";
            public string Description { get; set; } = "";
        }

        private async void OnOptionChanged(object value)
        {
            // Selecting the already active option does nothing, avoiding a needless rerender.
            if ((int)value == _previousSelectedOption) { return; }
            _selectedOption = (int)value;
            _previousSelectedOption = _selectedOption;
            
            StateHasChanged();
        }

        private async Task LoadData()
        {
            // Captures this call's number so results from older, slower calls can be discarded
            // after the await.
            var version = ++_loadVersion;
            IsLoading = true;
            try
            {
                var interval = State.GetSelectedIntervalOrDefault("Global");
                // Clamps the end of the interval to today, e.g. an interval ending next month is
                // queried only up to today's date.
                DateTime toDate = interval.ToDate > DateTime.Now.Date ? DateTime.Now.Date : interval.ToDate;
                var data = TendencyData;
                if (!string.IsNullOrWhiteSpace(StudentId))
                {
                    PersistKey = nameof(StudentId);
                    data = await Api.GetStudentTendencyAsync(StudentId, interval.FromDate, toDate);
                } else if (!string.IsNullOrWhiteSpace(TeacherId))
                {
                    PersistKey = nameof(TeacherId);
                    data = await Api.GetTeacherTendencyAsync(TeacherId, interval.FromDate, toDate, State.OnlyActive);
                }
                else if (!string.IsNullOrWhiteSpace(ActivityId))
                {
                    PersistKey = nameof(ActivityId);
                    data = await Api.GetActivityTendencyAsync(ActivityId, interval.FromDate, toDate, State.OnlyActive);
                }
                else if (!string.IsNullOrWhiteSpace(CourseId))
                {
                    PersistKey = nameof(CourseId);
                    data = await Api.GetCourseTendencyAsync(CourseId, interval.FromDate, toDate, State.OnlyActive);
                }
                else if (School)
                {
                    PersistKey = nameof(School);
                    data = await Api.GetAbsenceDaysSchoolAsync(interval.FromDate, interval.ToDate, State.OnlyActive);
                }
                // A newer LoadData started while this one awaited; its result wins, and this call
                // leaves IsLoading for that call to clear.
                if (version != _loadVersion) { return; }
                TendencyData = data;


                // A missing result or event list keeps the previously built series unchanged.
                if (TendencyData == null || TendencyData.Events == null) { return; }

                TotalAbsencePerDay = GetDayAbsences(TendencyData, true, interval.FromDate, toDate);
                AbsencePerDay = GetDayAbsences(TendencyData, false, interval.FromDate, toDate);

                if (ShowFuture)
                {
                    // With no days in the series, a default DayAbsenceInfo stands in as the
                    // starting point.
                    var last = TotalAbsencePerDay.LastOrDefault() ?? new DayAbsenceInfo();
                    var endOfFutureDate = TendencyData.Future.FutureEndDate;
                    // The three projections share the denominator last.Total plus the future
                    // minutes. Bestcase keeps the absence unchanged, Worstcase counts every future
                    // minute as absent, and Trendcase, through absenceBestcase, adds the Trend
                    // percentage of the future minutes. Example: Absence 60, Total 600 and 400
                    // future minutes give a denominator of 1000, so Bestcase ends at 6 and
                    // Worstcase at 46.
                    double absenceBestcase = last.Absence + (TendencyData.Trend.Trend / 100) * TendencyData.Future.Minutes;
                    double totalBestcase = last.Total + TendencyData.Future.Minutes;
                    double absenceWorstcase = last.Absence + TendencyData.Future.Minutes;

                    // One shared starting point for all three lines; it copies only Date and Value
                    // from the last day.
                    var acumulated = new DayAbsenceInfo() { Date = last.Date, Value = last.Value };
                    Bestcase.Clear();
                    Bestcase.Add(acumulated);
                    Bestcase.Add(new DayAbsenceInfo() { Date = Convert.ToDateTime(endOfFutureDate), Value = totalBestcase == 0 ? 0 : (last.Absence / totalBestcase) * 100 });

                    Worstcase.Clear();
                    Worstcase.Add(acumulated);
                    Worstcase.Add(new DayAbsenceInfo() { Date = Convert.ToDateTime(endOfFutureDate), Value = totalBestcase == 0 ? 0 : (absenceWorstcase / totalBestcase) * 100 });

                    Trendcase.Clear();
                    Trendcase.Add(acumulated);
                    Trendcase.Add(new DayAbsenceInfo() { Date = Convert.ToDateTime(endOfFutureDate), Value = totalBestcase == 0 ? 0 : (absenceBestcase / totalBestcase) * 100 });
                }

            }
            catch (Exception ex)
            {
                // Errors are reported through the notification manager instead of being rethrown.
                Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
            }
            finally
            {
                // Only the newest call clears the loading flag and rerenders, so a stale call
                // cannot hide the spinner of a running one.
                if (version == _loadVersion)
                {
                    IsLoading = false;
                    StateHasChanged();
                }
            }
        }

        public static List<DayAbsenceInfo> GetDayAbsences(AbsenceDaysResult data, bool aggregate, DateTime minDate, DateTime maxDate)
        {
            // Aggregation needs Past data; without it the per-day series is returned even when
            // aggregate is true.
            if (aggregate && data.Past != null)
            {
                return EventsToAverages(data.Events, data.Past, minDate, maxDate);
            } else
            {
                return EventsToStats(data.Events, minDate, maxDate);
            }
        }

        public static List<DayAbsenceInfo> EventsToStats(List<AbsenceDay> events, DateTime minDate, DateTime maxDate)
        {
            List<DayAbsenceInfo> result = [];

            var sortedEvents = events.OrderBy(e => e.Day).ToList();                        
            // An empty event list returns an empty list with no padded days, unlike
            // EventsToAverages.
            if (sortedEvents.Count == 0) { return result; }
            int pos = 0;
            var currentDate = minDate;
            var currentEvent = sortedEvents[pos];
            // Adelanta los dias vacios
            while (currentDate < currentEvent.Day && currentDate <= maxDate)
            {
                result.Add(new DayAbsenceInfo { Date = currentDate });
                currentDate = currentDate.AddDays(1);
            }

            // Walks one calendar day at a time and advances pos only when the current event's date
            // matches. An event dated before the current day, such as a second event on an already
            // handled date, never matches, so every later day gets an empty entry.
            while (currentDate <= maxDate && pos < sortedEvents.Count)
            {
                var dayEvent = sortedEvents[pos];
                // Si es el dia, calcula el evento
                if (dayEvent.Day.Date == currentDate.Date)
                {
                    // Percentage of the day's minutes that were absent, with floating division;
                    // e.g. 45 of 300 minutes gives 15, and a day with 0 minutes gives 0.
                    var value = dayEvent.Minutes == 0 ? 0 : (dayEvent.AbsenceMinutes / (double)dayEvent.Minutes) * 100.0;

                    result.Add(new DayAbsenceInfo
                    {
                        Absence = dayEvent.AbsenceMinutes,
                        Total = dayEvent.Minutes,
                        Value = value,
                        Date = currentDate
                    });

                    pos++;
                }
                else
                {
                    // Days without an event still get an entry so the series has one point per
                    // day.
                    result.Add(new DayAbsenceInfo { Date = currentDate });
                }

                currentDate = currentDate.AddDays(1);
            }

            // Añade los dias vacios restantes hasta la fecha final
            while (currentDate <= maxDate)
            {
                result.Add(new DayAbsenceInfo { Date = currentDate });
                currentDate = currentDate.AddDays(1);
            }

            return result;
        }

        public static List<DayAbsenceInfo> EventsToAverages(List<AbsenceDay> events, PastInfo past, DateTime minDate, DateTime maxDate)
        {
            List<DayAbsenceInfo> result = [];

            // Running totals start from the time before minDate, so the first days already show
            // the earlier absence ratio.
            double pastMinutes = past?.Minutes ?? 0;
            double pastAbsenceMinutes = past?.AbsenceMinutes ?? 0;

            var currentMinutes = pastMinutes;
            var currentAbsence = pastAbsenceMinutes;

            var sortedEvents = events.OrderBy(e => e.Day).ToList();
            int pos = 0;
            var currentDate = minDate;
            // With no events, every day from minDate to maxDate repeats the Past ratio.
            if (sortedEvents.Count == 0) {
                while (currentDate <= maxDate)
                {
                    result.Add(new DayAbsenceInfo()
                    {
                        Absence = currentAbsence,
                        Total = currentMinutes,
                        Value = currentMinutes == 0 ? 0 : (currentAbsence / currentMinutes) * 100.0,
                        Date = currentDate
                    });
                    currentDate = currentDate.AddDays(1);
                }
                return result;
            }
            var currentEvent = sortedEvents[pos];           
            // Adelanta los dias vacios
            while (currentDate < currentEvent.Day)
            {
                // Stops padding at maxDate even when the first event lies later.
                if (currentDate > maxDate) { break; }
                result.Add(new DayAbsenceInfo
                {
                    Absence = currentAbsence,
                    Total = currentMinutes,
                    Value = currentMinutes == 0 ? 0 : (currentAbsence / currentMinutes) * 100.0,
                    Date = currentDate
                });
                currentDate = currentDate.AddDays(1);
            }

            while (currentDate <= maxDate && pos < sortedEvents.Count)
            {
                var dayEvent = sortedEvents[pos];
                // Si es el dia, calcula el evento
                if (dayEvent.Day.Date == currentDate.Date)
                {                       
                    // Adds the matching day's minutes to the running totals. Example: Past 100
                    // absent of 1000 plus a day with 50 of 500 gives 150 of 1500, a Value of 10.
                    currentMinutes += dayEvent.Minutes;
                    currentAbsence += dayEvent.AbsenceMinutes;
                    pos++;
                }

                // Every day gets an entry; a day without an event repeats the previous cumulative
                // ratio.
                result.Add(new DayAbsenceInfo
                {
                    Absence = currentAbsence,
                    Total = currentMinutes,
                    Value = currentMinutes == 0 ? 0 : (currentAbsence / currentMinutes) * 100.0,
                    Date = currentDate
                });

                currentDate = currentDate.AddDays(1);
            }

            // Añade los dias vacios restantes hasta la fecha final
            while (currentDate <= maxDate)
            {
                // After the last event, the final totals are carried forward to maxDate.
                result.Add(new DayAbsenceInfo
                {
                    Absence = currentAbsence,
                    Total = currentMinutes,
                    Value = currentMinutes == 0 ? 0 : (currentAbsence / currentMinutes) * 100.0,
                    Date = currentDate
                });
                currentDate = currentDate.AddDays(1);
            }

            return result;
        }
    }
}
