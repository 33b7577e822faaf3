/*
 * Code-behind for a Blazor page where staff search students by name, expand one student to see
 * their answers, and download the search as a CSV file. Initialization subscribes to language
 * changes and redirects student-level users to the student page. For everyone else it loads the
 * templates and then builds QuestionHeadings from each template's questions. A search replaces
 * studentsLists and resets Page to 1. ShouldShowForStudent records the expanded student, and
 * GetQuestionsForStudent filters rows for it. Dispose removes the language subscription added in
 * OnInitializedAsync.
 */
using Blazored.LocalStorage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using ConsentModule.Managers;
using Microsoft.Extensions.Localization;
using ConsentModule.Localization;
using Microsoft.JSInterop;
using ConsentModule.Models;

namespace ConsentModule.Pages
{
    public partial class Students : IDisposable
    {
        #region Fields
        /// <summary>
        /// Pairs a template question id with its display text for multi-select use.
        /// </summary>
        public class QuestionForMultiSelect
        {
            public int TemplateQuestionId { get; set; }
            /// <summary>
            /// Built as the localized heading plus the template name in parentheses, e.g. "Photo"
            /// and "Trip" give "Photo(Trip)". With no heading in the selected language, the null
            /// concatenates as empty, giving "(Trip)".
            /// </summary>
            public string QuestionHeaderText { get; set; }
        }

        //Pagers
        public int PageSize { get; set; } = 40;
        /// <summary>
        /// One-based page index, reset to 1 after every successful search.
        /// </summary>
        public int Page { get; set; } = 1;

        [Inject]
        public HttpClient Http { get; set; }
        [Inject]
        public ILocalStorageService LocalStore { get; set; }
        [Inject]
        public Microsoft.Extensions.Configuration.IConfiguration Config { get; set; }
        [Inject]
        UserAccessManager Uam { get; set; }
        [Inject]
        NavigationManager Navigation { get; set; }
        [Inject]
        public LanguageManager LangManager { get; set; }
        [Inject]
        public IStringLocalizer<LanguageStrings> SharedLoc { get; set; }
        [Inject]
        public IStringLocalizer<Students> Loc { get; set; }
        [Inject]
        IJSRuntime JS { get; set; }
        public List<int> SelectedQuestionTemplateIds { get; set; }
        /// <summary>
        /// Cleared and refilled by LoadQuestionList whenever it runs.
        /// </summary>
        public ObservableCollection<QuestionForMultiSelect> QuestionHeadings { get; set; } = new ObservableCollection<QuestionForMultiSelect>();
        /// <summary>
        /// Raw search rows, possibly several per student and question; null until a search has
        /// returned.
        /// </summary>
        public StudentsListModel[] studentsLists;
        public string StudentName { get; set; } = "";
        public TemplatesModel[] templates;

        public void Dispose()
        {
            LangManager.OnChange -= OnChangeLanguage;
        }

        #endregion

        /// <summary>
        /// SLI id of the expanded student; 0 means none is expanded.
        /// </summary>
        public int ShouldShowForStudent { get; set; }
        public string SelectedPictureUrl { get; set; }
        public bool ShowPictureModal { get; set; }

        #region Functions
        protected override async Task OnInitializedAsync()
        {
            // Subscribed before the access check, so redirected users are also subscribed until
            // Dispose.
            LangManager.OnChange += OnChangeLanguage;
            if (Uam.UserAccessLevel == AccessLevel.Student)
            {
                Navigation.NavigateTo("studentpage");
                return;
            }
            else
            {
                // Templates must be loaded first because LoadQuestionList iterates them.
                templates = await Http.GetFromJsonAsync<TemplatesModel[]>($"api/GetTemplates");
                await LoadQuestionList();
                await base.OnInitializedAsync();
            }
        }

        protected void OnChangeLanguage()
        {
            // The reload is started and not awaited, so the handler returns at once;
            // LoadQuestionList triggers the re-render itself.
            Task.Run(LoadQuestionList);
        }

        protected async Task LoadQuestionList()
        {
            // Clearing first makes a language change replace the headings rather than append to
            // them; templates are then fetched one request at a time.
            QuestionHeadings.Clear();
            foreach (var template in templates)
            {
                QuestionListModel newModel = await Http.GetFromJsonAsync<QuestionListModel>($"api/GetTemplateQuestions?id={template.Number}");
                foreach (var question in newModel.Questions)
                {
                    QuestionHeadings.Add(new QuestionForMultiSelect
                    {
                        TemplateQuestionId = question.TemplateQuestionId,
                        QuestionHeaderText = newModel.QuestionsHeading.FirstOrDefault(x => x.TemplateQuestionId == question.TemplateQuestionId && x.LanguageID == LangManager.SelectedLanguage.LCID)?.QuestionHeading + "(" + template.Template + ")",
                    });
                }
            }
            StateHasChanged();
        }
        protected async void StartSearch()
        {
            // Any expanded student is collapsed even when the name is empty and no request is
            // made.
            ShouldShowForStudent = 0;
            if (StudentName != null && StudentName != "")
            {
                var result = await Http.GetFromJsonAsync<StudentsListModel[]>($"api/GetStudentsList?studentName={StudentName}&languageId={LangManager.SelectedLanguage.LCID}");
                studentsLists = result;
                Page = 1;
                StateHasChanged();
            }
        }

        protected async void StartSearchEnter(KeyboardEventArgs e)
        {
            // Every key press collapses the expanded student, not only Enter.
            ShouldShowForStudent = 0;
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                if (StudentName != null && StudentName != "")
                {
                    var result = await Http.GetFromJsonAsync<StudentsListModel[]>($"api/GetStudentsList?studentName={StudentName}&languageId={LangManager.SelectedLanguage.LCID}");
                    studentsLists = result;
                    Page = 1;
                    StateHasChanged();
                }
            }
        }

        private async Task<Stream> DownloadFile()
        {
            var streamResult = await Http.GetAsync($"api/GetStudentsListFile?studentName={StudentName}&languageId={LangManager.SelectedLanguage.LCID}");
            // The response body is returned as a stream for the browser download.
            return streamResult.Content.ReadAsStream();
        }
        private async Task DownloadFileFromStream()
        {
            var fileStream = await DownloadFile();
            var fileName = "ConsentStudentsList.csv";

            // Wraps the stream for JS interop; it is disposed when the method ends, after the call
            // has been awaited.
            using var streamRef = new DotNetStreamReference(stream: fileStream);

            // Hands the fixed file name and stream reference to the JavaScript function
            // downloadFileFromStream.
            await JS.InvokeVoidAsync("downloadFileFromStream", fileName, streamRef);
        }
        protected void ShowImageModal(string pictureUrl)
        {
            SelectedPictureUrl = pictureUrl;
            ShowPictureModal = true;
        }
        protected void SetSelectedStudent(int SLI_ID)
        {
            // Toggle: if 5 is expanded, selecting 5 again sets 0, while selecting 7 switches to 7.
            if (ShouldShowForStudent == SLI_ID)
            {
                ShouldShowForStudent = 0;
                return;
            }
            ShouldShowForStudent = SLI_ID;
        }

        public IEnumerable<StudentsListModel> GetQuestionsForStudent(int SLI_ID)
        {
            // Keeps the first row per TemplateQuestionId for this student, e.g. rows with question
            // ids 1, 1 and 2 yield two rows.
            return studentsLists.Where(x => x.StudentSliId == SLI_ID).GroupBy(x => x.TemplateQuestionId).Select(x => x.FirstOrDefault());
        }
        #endregion
    }
}
