/*
 * Renders the activity, course and activity-course pages against canned server answers and checks
 * both what each page shows and which request it sent. The constructor registers answers shared by
 * the class, keyed by request path without the query, and a single test can add its own before
 * calling StartAsync. Each test renders a page with its route parameters, waits for the
 * asynchronous load to reach the markup, and matches the recorded request by prefix.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AttendanceStatistics.Web.Pages;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using ELDANOR.Data.Models.Absence;
using ELDANOR.Data.Models.Absence.Students;
using ELDANOR.Data.Models.Absence.Tendency;
using Xunit;

namespace ELDANOR.Tests.Web
{
    // The activity, course and activity-course pages: tendency, students and continuous absence days.
    public class ActivityPagesTests : WebTestBase
    {
        /// <summary>
        /// A fixed day keeps the answer data independent of the date the tests run on.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 3, 2);

        public ActivityPagesTests()
        {
            // One tendency day with AbsencePercent 17.5 serves both the activity and the course
            // tendency tests; the pages are expected to print it as "17,5%", with a comma decimal
            // separator.
            var tendency = new AbsenceDaysResult { Events = new List<AbsenceDay> { new() { Day = Day, Minutes = 400, AbsenceMinutes = 70, AbsencePercent = 17.5 } } };
            Answers["activity/GetActivtyTendency"] = tendency;
            Answers["course/GetCourseTendency"] = tendency;
            Answers["activity/GetActivityStudents"] = new List<AbsenceData> { new() { SLI_ID = 7, name = "Sara Elev", login = "sara1", TotalMinutes = 400, Illegal = 40 } };
            // Two entries for the same SLI_ID on consecutive days, each fully absent at 300 of 300
            // minutes, give the continuous-days view a run to show for Bo Elev.
            Answers["activity/GetActivityContinuousDays"] = new List<ContinuousDay>
            {
                new() { SLI_ID = 8, login = "bo2", studentname = "Bo Elev", StartDate = Day, AvailableMinutes = 300, AbsMinutes = 300 },
                new() { SLI_ID = 8, login = "bo2", studentname = "Bo Elev", StartDate = Day.AddDays(1), AvailableMinutes = 300, AbsMinutes = 300 }
            };
        }

        [Theory]
        [InlineData("tendency", "activity/GetActivtyTendency?searchObject=1aMA", "17,5%")]
        [InlineData("students", "activity/GetActivityStudents?searchObject=1aMA", "Sara Elev")]
        [InlineData("continuousdays", "activity/GetActivityContinuousDays?searchObject=1aMA", "Bo Elev")]
        public async Task Activity_section_shows_its_data(string graph, string request, string shown)
        {
            await StartAsync();

            var cut = Render<Activity>(p => p.Add(x => x.ActivityId, "1aMA").Add(x => x.Graph, graph));

            // WaitForAssertion retries until the loaded data has re-rendered the page; a single
            // check right after Render could run before the answer arrives.
            cut.WaitForAssertion(() => Assert.Contains(shown, cut.Markup));
            Assert.Contains(Requests, r => r.StartsWith(request));
        }

        [Fact]
        public async Task Course_tendency_shows_the_course_absence()
        {
            await StartAsync();

            var cut = Render<Course>(p => p.Add(x => x.CourseId, "MA-B").Add(x => x.Graph, "tendency"));

            cut.WaitForAssertion(() => Assert.Contains("17,5%", cut.Markup));
            Assert.Contains(Requests, r => r.StartsWith("course/GetCourseTendency?searchObject=MA-B"));
        }

        [Fact]
        public async Task Course_activity_row_opens_the_activity()
        {
            await StartAsync();
            var cut = Render<Course>(p => p.Add(x => x.CourseId, "MA-B").Add(x => x.Graph, "activities"));

            // The page fills its grid (TeacherActivity rows) from Task.Run, which bUnit's dispatcher refuses; the row click itself:
            var click = typeof(Course).GetMethod("HandleActivityClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // The private handler runs through the renderer's dispatcher with a row whose Activity
            // is "1aMA", so the navigation happens as it would from a real grid click.
            await cut.InvokeAsync(() => click.Invoke(cut.Instance, new object[] { new Telerik.Blazor.Components.GridRowClickEventArgs { Item = new TeacherActivity { Activity = "1aMA" } } }));

            // The target address is built from the row's Activity value.
            Assert.Equal("http://localhost/activity/1aMA", Services.GetRequiredService<NavigationManager>().Uri);
        }

        [Fact]
        public async Task ActivityCoursePage_lists_the_students_on_the_course()
        {
            Answers["activitycourse/GetActivityCourse"] = new List<AbsenceData> { new() { SLI_ID = 7, name = "Sara Elev", login = "sara1", TotalMinutes = 400, Late = 30 } };
            await StartAsync();

            var cut = Render<ActivityCoursePage>(p => p.Add(x => x.ActivityId, "1aMA").Add(x => x.CourseId, "MA-B"));

            cut.WaitForAssertion(() => Assert.Contains("Sara Elev", cut.Markup));
            Assert.Contains(Requests, r => r.StartsWith("activitycourse/GetActivityCourse?Activity=1aMA&Course=MA-B"));
        }
    }
}
