/*
 * Covers start-up: StartAsync loads settings, user, report intervals and translations, and App
 * renders once started. The values come from WebTestBase's default GetUserInfo and
 * GetReportIntervals answers, plus a translation answer added here. One test refuses every call,
 * showing that start-up with a refused token ends in unknown access and a single redirect to the
 * overview.
 */
using System.Threading.Tasks;
using AttendanceStatistics.Web;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using Bunit;
using ELDANOR.Common.Absence;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ELDANOR.Tests.Web
{
    public class StartTests : WebTestBase
    {
        [Fact]
        public async Task SetSettings_loads_user_settings_intervals_and_translations()
        {
            // Only one culture with one entry: Overview should come back translated, and Students,
            // which has no entry, should come back as its own key.
            Answers["common/TranslationsAttendance"] = new[] { new { Culture = "da-DK", Entries = new { Overview = "Overblik" } } };

            await StartAsync();

            var state = Services.GetRequiredService<StateManager>();
            var user = Services.GetRequiredService<UserAccessManager>();
            Assert.Equal("Present", state.SiteSettings.languageSettings.PresentLabel);
            Assert.Equal(AccessLevel.InstitutionLeader, user.UserAccessLevel);
            Assert.Equal("tea1", user.UserVariablesObject.UserName);
            // This token comes from the in-memory configuration set up in WebTestBase, not from an
            // API answer.
            Assert.Equal("eldanor-local-token", user.Token);
            // The default answer holds exactly one interval, and its FromDate must survive
            // deserialization.
            Assert.Equal(new System.DateTime(2026, 1, 1), Assert.Single(state.ReportIntervals).FromDate);
            var localizer = Services.GetRequiredService<TranslationService>();
            Assert.Equal("Overblik", localizer["Overview"]);
            Assert.Equal("Students", localizer["Students"]);
        }

        [Fact]
        public async Task A_refused_token_at_start_gives_unknown_access_and_the_session_expired_dialog()
        {
            // Every call, including the ones made during start-up, now gets 401.
            SignedIn = false;

            await StartAsync();

            Assert.Equal(AccessLevel.Unknown, Services.GetRequiredService<UserAccessManager>().UserAccessLevel);
            Assert.True(Services.GetRequiredService<SessionManager>().IsSessionExpired());
            var navigation = Services.GetRequiredService<Bunit.TestDoubles.BunitNavigationManager>();
            navigation.LocationChanged += (_, _) => Assert.True(navigation.History.Count < 5, "loops between / and /overview"); // ends the loop instead of hanging
            var cut = Render<App>(); // at "/"
            cut.WaitForAssertion(() => Assert.Contains("Your session has expired", cut.Markup));
            Assert.Equal("overview", Assert.Single(navigation.History).Uri); // the main page sends on to the overview once, and the overview stays
        }

        [Fact]
        public async Task App_shows_the_overview_in_the_main_layout()
        {
            await StartAsync();

            var cut = Render<App>();
            // App is rendered first and then sent to the root path, where the overview is expected
            // to appear.
            Services.GetRequiredService<NavigationManager>().NavigateTo("/");

            // Overview tea1 joins the page title with the UserName from the default GetUserInfo
            // answer.
            cut.WaitForAssertion(() => Assert.Contains("Overview tea1", cut.Markup));
            Assert.Contains("All missing registrations", cut.Markup);
        }
    }
}
