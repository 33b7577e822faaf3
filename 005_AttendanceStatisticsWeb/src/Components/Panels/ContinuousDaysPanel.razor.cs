/*
 * Shows students' consecutive absence days for either an activity or a student, reloading whenever
 * the shared StateManager raises OnChange. Initialization subscribes and runs the first load, and
 * Dispose removes the subscription. LoadData resolves the date range through the state and calls
 * the API. Grid rows navigate to a student page and get a badge class based on the day count.
 */
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;

namespace AttendanceStatistics.Web.Components.Panels;

/// <summary>
/// Panel for displaying students with consecutive absence days
/// </summary>
partial class ContinuousDaysPanel : IDisposable
{
 [Inject] 
 private TranslationService Localizer { get; set; } = null!;
 [Inject] 
 private NotificationManager Notify { get; set; } = null!;
 [Inject] 
 private NavigationManager Navigation { get; set; } = null!;
 [Inject] 
 private StateManager State { get; set; } = null!;
 [Inject] 
 private AbsenceApiService Api { get; set; } = null!;

 [Parameter] 
 public string? ActivityId { get; set; }
 [Parameter] 
 public string? StudentId { get; set; }
 [Parameter] 
 public DateTime? StartDate { get; set; }
 [Parameter] 
 public DateTime? EndDate { get; set; }
 [Parameter] 
 public bool OnlyActive { get; set; } = true;
 [Parameter] 
 public int PageSize { get; set; } = 20;
 [Parameter] 
 public bool ShowDateRange { get; set; } = false;

 private bool isLoading;
 private List<ContinuousDaysResult> continuousDaysData = [];
 private int pageSize = 20;

 protected override async Task OnInitializedAsync()
 {
  // The PageSize parameter is copied only once, here, so later changes to the parameter do not
  // reach pageSize.
  pageSize = PageSize;
  State.OnChange += HandleStateChange;
  HandleStateChange();
 }

 public void Dispose()
 {
  // This detaches the handler from the StateManager, so a disposed panel is no longer called back
  // when the state changes.
  State.OnChange -= HandleStateChange;
 }

 private async void HandleStateChange()
 {
  // A state change that arrives while a load is running is dropped rather than queued. Nothing
  // loads until one of the two ids is set.
  if (!isLoading && (ActivityId != null || StudentId != null))
  {
   _ = LoadData();
  }
 }

 private async Task LoadData()
 {
  isLoading = true;

  try
  {
   (DateTime fromDate, DateTime toDate) = State.GetDateRange("global", StartDate, EndDate);

   // ActivityId takes precedence when both ids are set. The early return still passes through
   // finally, which re-renders the panel.
   if (!string.IsNullOrWhiteSpace(ActivityId))
   {
    continuousDaysData = await Api.GetActivityContinuousDaysAsync(ActivityId, fromDate, toDate, OnlyActive);
    return;
   }

   if (!string.IsNullOrWhiteSpace(StudentId))
   {
    continuousDaysData = await Api.GetStudentContinuousDaysAsync(StudentId, fromDate, toDate);
   }
  }
  catch (Exception ex)
  {
   // On failure the previously loaded rows stay in place.
   Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
  }
  finally
  {
   isLoading = false;
   StateHasChanged();
  }
 }

 private void HandleRowClick(GridRowClickEventArgs args)
 {
  // Rows without a login are ignored.
  if (args.Item is ContinuousDaysResult result && !string.IsNullOrWhiteSpace(result.login))
  {
   Navigation.SafeNavigateTo($"student/{result.login}");
  }
 }

 /// <summary>
 /// The thresholds are checked from highest to lowest. For example, 6 days matches "&gt;= 5" and
 /// gives "badge-warning", while 2 days gives "badge-default".
 /// </summary>
 private string GetDaysClass(int days) => days switch
 {
  >= 7 => "badge-danger",
  >= 5 => "badge-warning",
  >= 3 => "badge-info",
  _ => "badge-default"
 };
}
