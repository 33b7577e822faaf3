/*
 * Loads a student's weekly attendance figures and turns them into four bar chart series: illegal,
 * late, legal and present. Subscribing to the state manager's change event makes every state
 * change start a new load, and the first load runs during initialization. A version counter
 * ensures that only the newest load writes its data, clears the loading flag and re-renders.
 * Legend clicks toggle series indexes in a hidden list that the visibility check reads, and the
 * label step grows with the number of weeks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;
using Telerik.Blazor.Components.Common.Charts.Series;
using ELDANOR.Data.Models;
using ELDANOR.Data.Models.Absence;
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Services;
using AttendanceStatistics.Web.Extensions;

namespace AttendanceStatistics.Web.Components.Panels
{
    public partial class StudentBarChartPanel : IDisposable
    {
        /// <summary>
        /// When this is null, empty or whitespace, LoadData returns before any request and leaves
        /// isLoading true.
        /// </summary>
        [Parameter] public string StudentId { get; set; }
        [Parameter] public DateTime? StartDate { get; set; }
        [Parameter] public DateTime? EndDate { get; set; }
        [Parameter] public string Title { get; set; } = "";
        
        /// <summary>
        /// Holds the series indexes hidden by legend clicks, at most one entry per index.
        /// </summary>
        private List<int> NotVisibleSeriesIndexes { get; set; } = new List<int>();        
        private bool isLoading = true;
        private BarChartResult barChartData;
        /// <summary>
        /// Each load takes the next value, so a load whose response arrives after a newer load has
        /// started can see that it is stale.
        /// </summary>
        private int loadVersion;
        
        /// <summary>
        /// These lists are cleared and rebuilt on every load, with one point per week in each.
        /// </summary>
        private List<ChartDataPoint> _illegalSeries = new();
        private List<ChartDataPoint> _lateSeries = new();
        private List<ChartDataPoint> _legalSeries = new();
        private List<ChartDataPoint> _presentSeries = new();

        [Inject] private TranslationService Localizer { get; set; }
        [Inject] private NotificationManager Notify { get; set; }
        [Inject] private StateManager State { get; set; }
        [Inject] private AbsenceApiService Api { get; set; }

        protected override async Task OnInitializedAsync()
        {
            Title = Localizer["WeeklyAbsence"];
            // Dispose removes this handler again.
            State.OnChange += HandleStateChange;
            HandleStateChange();
        }

        public void Dispose()
        {
            State.OnChange -= HandleStateChange;
        }

        private async void HandleStateChange()
        {
            // The load is started without being awaited; the version check is what keeps
            // overlapping loads in order.
            LoadData();
        }

        private async Task LoadData()
        {
            if (string.IsNullOrWhiteSpace(StudentId))
            {
                return;
            }
            // Load A takes version 1 and load B takes 2; when A's response arrives loadVersion is
            // 2, so A returns and its finally block neither clears isLoading nor re-renders.
            var version = ++loadVersion;
            isLoading = true;

            try
            {
                // The range comes from the interval stored in state under "Global".
                var interval = State.GetSelectedIntervalOrDefault("Global");
                var response = await Api.GetStudentBarChartAsync(StudentId, interval.FromDate, interval.ToDate);
                if (version != loadVersion) return;
                // Serializing the response and deserializing it converts it into a BarChartResult,
                // and an empty result is used if deserialization yields null.
                barChartData = JsonSerializer.Deserialize<BarChartResult>(JsonSerializer.Serialize(response)) 
                    ?? new BarChartResult();
                
                foreach (var item in barChartData.Items)
                {
                    // Each value passes through FormatAbsenceValue and is parsed back to a float,
                    // so the bars carry the formatted value.
                    item.Present = float.Parse(State.FormatAbsenceValue(item?.Present ?? 0));
                    item.Late = float.Parse(State.FormatAbsenceValue(item?.Late ?? 0));
                    item.Legal = float.Parse(State.FormatAbsenceValue(item?.Legal ?? 0));
                    item.Illegal = float.Parse(State.FormatAbsenceValue(item?.Illegal ?? 0));
                }

                // Clearing first keeps points from earlier loads from piling up.
                _illegalSeries.Clear();
                _lateSeries.Clear();
                _legalSeries.Clear();
                _presentSeries.Clear();
                
                if (barChartData?.Items == null || State == null || State.SiteSettings == null)
                {
                    isLoading = false;
                    return;
                }

                foreach (var item in barChartData.Items)
                {
                    // Every series uses the week number as its category, so the four bars for a
                    // week share one slot.
                    var catString = item.WeekNumber.ToString();

                    // Colors and labels come from the site settings, so the chart follows those
                    // settings per series.
                    _illegalSeries.Add(new ChartDataPoint
                    {
                        Category = catString,
                        Value = item.Illegal,
                        Color = State.SiteSettings.absSettings.AbsenceColorIllegal,
                        Tag = State.SiteSettings.languageSettings.IllegalLabel
                    });

                    _lateSeries.Add(new ChartDataPoint
                    {
                        Category = catString,
                        Value = item.Late,
                        Color = State.SiteSettings.absSettings.AbsenceColorLate,
                        Tag = State.SiteSettings.languageSettings.LateLabel
                    });

                    _legalSeries.Add(new ChartDataPoint
                    {
                        Category = catString,
                        Value = item.Legal,
                        Color = State.SiteSettings.absSettings.AbsenceColorLegal,
                        Tag = State.SiteSettings.languageSettings.LegalLabel
                    });

                    _presentSeries.Add(new ChartDataPoint
                    {
                        Category = catString,
                        Value = item.Present,
                        Color = State.SiteSettings.absSettings.AbsenceColorPresent,
                        Tag = State.SiteSettings.languageSettings.PresentLabel
                    });
                }
            }
            catch (Exception ex)
            {
                // If a load fails, the error is shown and the series keep whatever they held at
                // that point.
                Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
            }
            finally
            {
                // Only the newest load clears the loading flag and asks for a re-render.
                if (version == loadVersion)
                {
                    isLoading = false;
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// For example, 30 weeks is more than 26 but not more than 40, so the step is 3; 16 or
        /// fewer weeks, or no data, gives 1.
        /// </summary>
        private int GetLabelStep()
        {
            if (barChartData?.Items == null || !barChartData.Items.Any()) return 1;

            int dataCount = barChartData.Items.Count();
            if (dataCount > 40) return 4;
            if (dataCount > 26) return 3;
            if (dataCount > 16) return 2;
            
            return 1;
        }
        
        private void OnLegendClickHandler(ChartLegendItemClickEventArgs args)
        {
            // A first click on a series hides it, and a second click shows it again.
            if (!NotVisibleSeriesIndexes.Contains(args.SeriesIndex))
            {
                NotVisibleSeriesIndexes.Add(args.SeriesIndex);
                return;
            }

            NotVisibleSeriesIndexes.Remove(args.SeriesIndex);
        }

        private bool GetSeriesVisibility(int idx)
        {
            // A series is visible unless its index is in the hidden list.
            return !NotVisibleSeriesIndexes.Contains(idx);
        }
    }
}
