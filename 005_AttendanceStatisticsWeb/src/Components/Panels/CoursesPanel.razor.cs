/*
 * Lists the current user's courses for the globally selected interval and reloads on every
 * StateManager change. The loadVersion counter lets only the newest load publish its results and
 * clear the loading flag. A row click goes to the parent's callback when one is bound, otherwise
 * to the course page.
 */
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;
using ELDANOR.Data.Models;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Components.Panels;

/// <summary>
/// Panel for displaying teacher's courses
/// </summary>
partial class CoursesPanel : IDisposable
{
 [Inject] 
 private TranslationService Localizer { get; set; } = null!;
 [Inject] 
 private StateManager State { get; set; } = null!;
 [Inject] 
 private NavigationManager Navigation { get; set; } = null!;
 [Inject] 
 private UserAccessManager UserAccess { get; set; } = null!;
 [Inject] 
 private NotificationManager Notify { get; set; } = null!;
 [Inject] 
 private AbsenceApiService Api { get; set; } = null!;

 [Parameter] 
 public bool OnlyActive { get; set; } = true;
 [Parameter] 
 public EventCallback<string> OnCourseClick { get; set; }

 private bool isLoading;
 private List<CourseType>? courses;
 private int loadVersion;

 protected override async Task OnInitializedAsync()
 {
  State.OnChange += HandleStateChange;
  HandleStateChange();
 }

 public void Dispose()
 {
  State.OnChange -= HandleStateChange;
 }

 private async void HandleStateChange()
 {
  _ = LoadData();
 }

 private async Task LoadData()
 {
  // Each load takes a new number. A load that finishes after a newer one has started discards its
  // result. For example, if load 1 returns after load 2 has begun, it leaves courses unchanged.
  var version = ++loadVersion;
  isLoading = true;

  try
  {
   ReportInterval defaultInterval = State.GetSelectedIntervalOrDefault("Global");
   // The active filter comes from State.OnlyActive, and the OnlyActive parameter plays no part
   // here.
   var result = await Api.GetTeacherCoursesAsync(((UserVariablesCore)UserAccess.UserVariablesObject).UserName, defaultInterval.FromDate, defaultInterval.ToDate, State.OnlyActive);
   if (version != loadVersion)
    return;
   courses = result;
  }
  catch (Exception ex)
  {
   Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
  }
  finally
  {
   // Only the newest load clears isLoading and re-renders, so an earlier call cannot hide the
   // indicator while a later one is still pending.
   if (version == loadVersion)
   {
    isLoading = false;
    StateHasChanged();
   }
  }
 }

 private async Task HandleCourseClick(GridRowClickEventArgs args)
 {
  if (args.Item is CourseType course)
  {
   // A bound callback replaces navigation and receives the course identifier.
   if (OnCourseClick.HasDelegate)
   {
    await OnCourseClick.InvokeAsync(course.Course);
   }
   else
   {
    Navigation.SafeNavigateTo($"course/{course.Course}");
   }
  }
 }
}
