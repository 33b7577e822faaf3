/*
 * Loads start-up state in a fixed order: culture first, because the UI culture name it leaves
 * (da-DK when none is set) goes to both the translator and the site-settings request; then the
 * configured token; then site settings, which fill the user's variables, access level and image.
 * Any exception from that request marks the user Unknown and returns, so report periods,
 * preferences and translations stay unloaded. Otherwise those three load one after another, each
 * awaited before the next.
 */
using System.Globalization;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using Microsoft.Extensions.Configuration;

namespace AttendanceStatistics.Web.Services
{
    // Start-up hook (Program.Main awaits SetSettings before RunAsync): loads culture, user info,
    // site settings, report intervals, saved preferences and translations into the scoped managers.
    public class Settings
    {
        /// <summary>
        /// Services handed in through the constructor; SetSettings writes into State and UserAccess
        /// and reads the rest.
        /// </summary>
        private readonly AbsenceApiService Api;
        private readonly StateManager State;
        private readonly UserAccessManager UserAccess;
        private readonly TranslationService Localizer;
        private readonly CultureManager Culture;
        private readonly IConfiguration Config;

        public Settings(AbsenceApiService Api, StateManager State, UserAccessManager UserAccess,
                        TranslationService Localizer, CultureManager Culture, IConfiguration Config)
        {
            this.Api = Api;
            this.State = State;
            this.UserAccess = UserAccess;
            this.Localizer = Localizer;
            this.Culture = Culture;
            this.Config = Config;
        }

        public async Task SetSettings()
        {
            await Culture.InitializeAsync();
            var cultureName = CultureInfo.DefaultThreadCurrentUICulture?.Name ?? "da-DK";
            Localizer.SetCulture(cultureName);
            UserAccess.Token = Config["token"];

            try
            {
                var info = await Api.GetSiteSettingsAsync(cultureName);
                State.SiteSettings = info;
                UserAccess.UserVariablesObject = info.userVariables;
                UserAccess.UserAccessLevel = info.accessLevel;
                UserAccess.UserImage = info.userImage;
            }
            catch
            {
                // Not signed in (401) or no server: the app still starts so that the session dialog can show
                UserAccess.UserAccessLevel = ELDANOR.Common.Absence.AccessLevel.Unknown;
                return;
            }

            State.ReportIntervals = await Api.GetReportPeriodsAsync();
            await State.LoadPreferencesAsync();
            await Localizer.InitializeAsync();
        }
    }
}
