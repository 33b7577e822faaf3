/*
 * Checks that each settings control updates StateManager or the culture, then writes the result to
 * local storage, read back from recorded localStorage.setItem calls. These tests change the
 * process-wide culture defaults. The class therefore runs in its own non-parallel collection and
 * puts back the saved defaults in Dispose. Each test calls StartAsync before rendering so settings
 * are loaded first.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using AttendanceStatistics.Web.Components;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ELDANOR.Tests.Web
{
    // Culture changes the whole process's default culture, so these run apart from the other tests.
    [CollectionDefinition(nameof(SettingsTests), DisableParallelization = true)]
    public class SettingsCollection { }

    // The user's settings: preferences panel, language (culture) and calculation mode; each is kept in local storage.
    [Collection(nameof(SettingsTests))]
    public class SettingsTests : WebTestBase
    {
        /// <summary>
        /// Captured at construction, before the test body runs, so Dispose can restore whatever
        /// defaults the process had, null included.
        /// </summary>
        private readonly CultureInfo _culture = CultureInfo.DefaultThreadCurrentCulture, _uiCulture = CultureInfo.DefaultThreadCurrentUICulture;

        protected override void Dispose(bool disposing)
        {
            // Restored because the culture test sets process-wide defaults, which would otherwise
            // carry over into later tests.
            CultureInfo.DefaultThreadCurrentCulture = _culture;
            CultureInfo.DefaultThreadCurrentUICulture = _uiCulture;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns the value of the latest preferences write and ignores earlier ones. It throws if
        /// no such write has happened yet.
        /// </summary>
        private string SavedPreferences() => (string)JSInterop.Invocations["localStorage.setItem"].Last(i => (string)i.Arguments[0] == "eldanor-attendance-preferences").Arguments[1];

        [Fact]
        public async Task Preferences_only_active_is_saved()
        {
            await StartAsync();
            var state = Services.GetRequiredService<StateManager>();

            var cut = Render<PreferencesPanel>();
            cut.Find("#onlyActiveCheckPanel").Change(false);

            Assert.False(state.OnlyActive);
            // The state flag is checked at once, but the saved JSON needs a wait because the write
            // to local storage can finish later.
            cut.WaitForAssertion(() => Assert.Contains("\"OnlyActive\":false", SavedPreferences()));
        }

        [Fact]
        public async Task Culture_change_loads_the_languages_labels_and_sets_the_culture()
        {
            await StartAsync();

            var cut = Render<CultureSelector>();
            // Option value 1 is expected to select en-US, so the test depends on the selector's
            // option order.
            cut.Find("select").Change("1");

            cut.WaitForAssertion(() => Assert.Equal("en-US", CultureInfo.DefaultThreadCurrentUICulture.Name));
            // Changing culture fetches user info again with the new culture name in the query.
            Assert.Contains(Requests, r => r == "common/GetUserInfo?CultureInfoName=en-US");
            Assert.Equal("en-US", JSInterop.Invocations["blazorCulture.set"].Last().Arguments[0]);
            // With no TranslationsAttendance answer set here, the lookup yields the key itself.
            Assert.Equal("Students", Services.GetRequiredService<TranslationService>()["Students"]);
            Assert.True(Services.GetRequiredService<BunitNavigationManager>().History.First().Options.ForceLoad);
        }

        [Fact]
        public async Task Calculation_mode_in_lessons_uses_the_edited_lesson_length()
        {
            await StartAsync();
            var state = Services.GetRequiredService<StateManager>();

            var cut = Render<CalculationModeSelector>();
            // Option 1 is expected to be lessons mode, as asserted below.
            cut.Find("select").Change("1");
            cut.Find(".lesson-length-value").Click();
            cut.Find(".lesson-length-input").Change("50");
            // The editor's primary button commits the typed length of 50 minutes.
            cut.Find(".lesson-length-editor .btn-primary").Click();

            Assert.Equal(StateManager.AbsenceDisplayMode.Lessons, state.CurrentAbsenceDisplayMode);
            Assert.Equal(50, state.LessonLengthMinutes);
            Assert.Contains("50", cut.Find(".lesson-length-value").TextContent);
            // The saved JSON must hold the mode as its name string and the length as a number,
            // adjacent and in that order.
            cut.WaitForAssertion(() => Assert.Contains("\"AbsenceDisplayMode\":\"Lessons\",\"LessonLengthMinutes\":50", SavedPreferences()));
        }
    }
}
