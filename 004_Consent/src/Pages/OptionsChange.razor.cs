/*
 * Loads and saves per-language settings for users allowed to change them. On start it subscribes
 * to language changes so the page re-renders, sends student, teacher and view-all users to the
 * Students page, and loads the settings list from a sample JSON file when the "debug" setting is
 * true or from the API otherwise. Saving posts only the entry for the selected language and
 * reports the result through notifications.
 */
#nullable disable
namespace ConsentModule.Pages
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Json;
    using System.Threading.Tasks;
    using Blazored.LocalStorage;
    using Microsoft.AspNetCore.Components;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Localization;
    using ConsentModule.Managers;
    using ConsentModule.Localization;
    using ConsentModule.Models;
    using Telerik.Blazor.Components;
    using Telerik.Blazor;

    public partial class OptionsChange : ComponentBase, IDisposable
    {
        [Inject] HttpClient Http { get; set; }
        [Inject] IConfiguration Config { get; set; }
        [Inject] LanguageManager LangManager { get; set; }
        [Inject] UserAccessManager Uam { get; set; }
        [Inject] NavigationManager Navigation { get; set; }
        [Inject] NotificationManager Notify { get; set; }
        [Inject] IStringLocalizer<LanguageStrings> SharedLoc { get; set; }
        [Inject] IStringLocalizer<OptionsChange> Loc { get; set; }

        private TelerikEditor EditorRef { get; set; }
        List<Settings> settings;
        /// <summary>
        /// Removes the handler added in OnInitializedAsync so language changes stop re-rendering
        /// this component once it is gone.
        /// </summary>
        public void Dispose()
        {
            LangManager.OnChange -= StateHasChanged;
        }
        protected override async Task OnInitializedAsync()
        {
            LangManager.OnChange += StateHasChanged;

            // The redirect returns before loading, so settings stays null for these users.
            if (Uam.UserAccessLevel == AccessLevel.Student || Uam.UserAccessLevel == AccessLevel.Teacher || Uam.UserAccessLevel == AccessLevel.ViewAll)
            {
                Navigation.NavigateTo("Students");
                return;
            }
            // Convert.ToBoolean gives false for a missing key but throws on text other than true
            // or false.
            if (Convert.ToBoolean(Config["debug"]))
            {
                settings = await Http.GetFromJsonAsync<List<Settings>>("sample-data/settings.json");
            }
            else
            {
                settings = await Http.GetFromJsonAsync<List<Settings>>("api/GetSettings");
            }
        }

        protected async void SaveOptions()
        {
            if (Convert.ToBoolean(Config["debug"]))
            {
                Notify.ShowSuccessNotification(Loc["SettingsSaved"]);
            }
            else
            {
                try
                {
                    // Only the entry whose LCID matches the selected language is sent; if none
                    // matches, FirstOrDefault yields null and null is posted.
                    var response = await Http.PostAsJsonAsync("api/SaveSettings", settings.FirstOrDefault(x => x.LCID == LangManager.SelectedLanguage.LCID), ProgramVariables.jsonOptions);
                    // A non-success status throws HttpRequestException, which the catch below
                    // turns into an error notification with its message.
                    response.EnsureSuccessStatusCode();
                    Notify.ShowSuccessNotification(Loc["SettingsSaved"]);
                }
                catch (HttpRequestException ex)
                {
                    Notify.ShowErrorNotification(ex.Message);
                }
            }
        }

        List<IEditorTool> EditorTools { get; set; }
    }
}
