/*
 * Renders an admin page for editing the consent questions linked to a template, where each
 * question keeps a heading and a text per language. On start it copies the token from browser
 * local storage into the shared HttpClient's default headers. It sends student, teacher and
 * view-all users to another page, and for everyone else loads templates and question lists from
 * sample JSON files (debug setting) or from the API. Adding, editing and deleting only change the
 * in-memory questionList and set PendingChanges; nothing reaches the server until SaveQuestions
 * posts the whole list and reloads it. The Questions list is an editing buffer with one entry per
 * language, filled by AddQuestion, EditQuestion or AddExistingQuestion and copied back by
 * OnSubmitHandler. The render tree is built by hand in BuildRenderTree and its Build* helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Forms;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Configuration;
using System.Net.Http.Json;
using ConsentModule.Localization;
using ConsentModule.Managers;
using ConsentModule.Models;

namespace ConsentModule.Pages
{
    /// <summary>
    /// Both routes map to this component, so it is what the app shows at its root path as well as
    /// at /template.
    /// </summary>
    [Route("/template")]
    [Route("/")]
    public class Templates : ComponentBase, IDisposable
    {
        /// <summary>
        /// The header setup in OnInitializedAsync changes this client's DefaultRequestHeaders, so
        /// every later request through this client instance carries them, not just the ones made
        /// here.
        /// </summary>
        [Inject]
        public HttpClient Http { get; set; }

        [Inject] public ILocalStorageService LocalStore { get; set; }
        [Inject]
        public IConfiguration Config { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        public LanguageManager LangManager { get; set; }

        [Inject]
        public NotificationManager Notify { get; set; }

        [Inject]
        public IStringLocalizer<Pages.Templates> Loc { get; set; }

        [Inject]
        public IStringLocalizer<LanguageStrings> SharedLoc { get; set; }

        [Inject]
        private UserAccessManager Uam { get; set; }

        [Inject]
        private ILocalStorageService LocalStorage { get; set; }

        /// <summary>
        /// Provided by an ancestor component rather than injected; used for the confirm prompts
        /// shown before switching templates with unsaved changes and before deleting a question.
        /// </summary>
        [CascadingParameter]
        public DialogFactory Dialogs{ get; set; }

        /// <summary>
        /// Drives both template dropdowns. It can end up null if the API returns a JSON null, which
        /// is why BuildTemplateSelection checks it before looping.
        /// </summary>
        private List<TemplatesModel> templates = new List<TemplatesModel>();
        /// <summary>
        /// Template whose questions are held in questionList and shown in the card; new questions
        /// take its Number as their TemplateId.
        /// </summary>
        private TemplatesModel selectedTemplate;
        /// <summary>
        /// Template picked in the "add existing" window. It is tracked separately from
        /// selectedTemplate, so browsing there never changes the template being edited.
        /// </summary>
        private TemplatesModel existingSelectedTemplate;
        /// <summary>
        /// Questions of existingSelectedTemplate, used only as a source to copy from in
        /// AddExistingQuestion.
        /// </summary>
        private QuestionListModel existingQuestionList = new QuestionListModel();
        /// <summary>
        /// Question chosen in the second dropdown of the "add existing" window. 0 means nothing is
        /// selected, and AddExistingQuestion then does nothing.
        /// </summary>
        private int SelectedTemplateQuestionId;
        /// <summary>
        /// Working copy that is edited and posted. Its Questions, QuestionsHeading and
        /// QuestionsText rows are tied together by TemplateQuestionId, and the heading and text
        /// rows are split by LanguageID.
        /// </summary>
        private QuestionListModel questionList = new QuestionListModel();
        /// <summary>
        /// Editing buffer with one Question per language, each the model of one form tab. The first
        /// entry's TemplateQuestionId tells OnSubmitHandler whether to update an existing question
        /// (non-zero) or to add a new one (zero).
        /// </summary>
        public List<Question> Questions { get; set; } = new List<Question>();
        /// <summary>
        /// Placeholder id for unsaved new questions. It starts at -1 and goes down after each
        /// submit, so local questions never share an id: the first one created gets -1, the next
        /// -2, and so on.
        /// </summary>
        private int tempQuestionTemplateId = -1;
        /// <summary>
        /// Reset to 0 whenever the question window opens, so the first language tab is the one
        /// shown.
        /// </summary>
        public int ActiveTabIndex { get; set; } = 0;
        public bool CreateQuestionWindowVisible { get; set; }
        public bool CreateExistingQuestionWindowVisible { get; set; }
        public bool IsMandatory { get; set; }
        /// <summary>
        /// Set by submitting the form and by deleting; cleared by a successful save and by
        /// switching templates. While it is true, OnSelectedChange asks for confirmation before
        /// discarding edits.
        /// </summary>
        public bool PendingChanges = false;

        protected override async Task OnInitializedAsync()
        {
            // The token is stored on the injected access manager before any request is made, so
            // the headers below and the access check further down both use it.
            Uam.Token = await LocalStorage.GetItemAsStringAsync("eldanor-consent-token");
            // Headers are added only for a non-empty token and only when neither header is present
            // yet. Add appends rather than replaces, so coming back to this page would otherwise
            // give the shared client duplicate header values.
            if (Uam.Token != null && Uam.Token != "" && !Http.DefaultRequestHeaders.Contains("Eldanor-Token")
                && !Http.DefaultRequestHeaders.Contains("Authorization"))
            {
                Http.DefaultRequestHeaders.Add("Authorization", Uam.Token);
                Http.DefaultRequestHeaders.Add("Eldanor-Token", Uam.Token);
            }

            // Re-renders the page when the language changes, so headings and texts switch to the
            // new LCID. Dispose removes this handler so the manager no longer calls into a
            // disposed component.
            LangManager.OnChange += StateHasChanged;

            // These three access levels are sent to the Students page and load no template data at
            // all.
            if (Uam.UserAccessLevel == AccessLevel.Student || Uam.UserAccessLevel == AccessLevel.Teacher
                || Uam.UserAccessLevel == AccessLevel.ViewAll)
            {
                Navigation.NavigateTo("Students");
            }
            else
            {
                // Convert.ToBoolean returns false for a missing (null) setting, accepts
                // "true"/"false" in any letter case, and throws FormatException for any other
                // text.
                if (Convert.ToBoolean(Config["debug"]))
                {
                    // Debug path: both lists come from static sample files and the first template
                    // is selected in both places. SelectedTemplateQuestionId stays 0 here, so
                    // adding an existing question needs a pick in the question dropdown first.
                    templates = await Http.GetFromJsonAsync<List<TemplatesModel>>("sample-data/templates.json");
                    selectedTemplate = templates.FirstOrDefault();
                    existingSelectedTemplate = templates.FirstOrDefault();
                    existingQuestionList = await Http.GetFromJsonAsync<QuestionListModel>("sample-data/questions.json");
                    questionList = await Http.GetFromJsonAsync<QuestionListModel>($"sample-data/questions.json");
                }
                else
                {
                    // GetFromJsonAsync can return null for a JSON null body, hence the
                    // null-conditional before FirstOrDefault.
                    templates = await Http.GetFromJsonAsync<List<TemplatesModel>>("api/GetTemplates");
                    selectedTemplate = templates?.FirstOrDefault();
                    // An empty or null template list ends initialisation early. Both question
                    // lists keep their initial new QuestionListModel values, and no
                    // token-dependent lists are loaded.
                    if (selectedTemplate == null)
                    {
                        return;
                    }
                    // The card and the "add existing" window both start on the first template, so
                    // this request and the one below fetch the same id.
                    questionList = await Http.GetFromJsonAsync<QuestionListModel>($"api/GetTemplateQuestions?id={selectedTemplate.Number}");

                    existingSelectedTemplate = templates.FirstOrDefault();
                    existingQuestionList = await Http.GetFromJsonAsync<QuestionListModel>($"api/GetTemplateQuestions?id={existingSelectedTemplate.Number}");

                    // Preselects the first question so that the browser's default first option and
                    // SelectedTemplateQuestionId agree, and saving in the window without touching
                    // the dropdown copies that question.
                    var nextquestion = existingQuestionList.Questions.FirstOrDefault();
                    if (nextquestion != null)
                    {
                        this.SelectedTemplateQuestionId = nextquestion.TemplateQuestionId;
                    }
                }
            }
        }

        protected void AddQuestion()
        {
            Questions.Clear();

            foreach(Language language in LangManager.Languages)
            {
                Questions.Add(new Question
                {
                    LanguageID = language.LCID
                });
            }

            this.IsMandatory = false;
            this.ActiveTabIndex = 0;
            this.CreateQuestionWindowVisible = true;
        }

        /// <summary>
        /// This is async void, so the EventCallback wrapping it cannot await it and re-renders only
        /// once, before the awaits finish. The StateHasChanged at the end is what shows the newly
        /// loaded questions.
        /// </summary>
        protected async void OnSelectedChange(ChangeEventArgs e)
        {
            bool changeTemplate = true;
            // Only asks when there are unsaved local changes. Declining returns without touching
            // selectedTemplate or questionList.
            if (PendingChanges)
            {
                changeTemplate = await Dialogs.ConfirmAsync($"{Loc["QuestionUnsavedChanges"]}",
                            Loc["QuestionDeleteConfirmHeader"]);
            }

            if (!changeTemplate)
            {
                return;
            }

            // Cleared before reloading because replacing questionList throws away any unsaved
            // edits of the old template.
            PendingChanges = false;
            // Option values are the template Numbers written by BuildTemplateSelection, so a value
            // of "7" parses to 7 and selects the template with Number 7.
            var intValue = int.Parse(e.Value.ToString());

            selectedTemplate = templates.FirstOrDefault(x => x.Number == intValue);
            questionList = await Http.GetFromJsonAsync<QuestionListModel>($"api/GetTemplateQuestions?id={selectedTemplate.Number}");
            this.StateHasChanged();
        }

        /// <summary>
        /// Affects only the "add existing" window: questionList, selectedTemplate and
        /// PendingChanges are left alone.
        /// </summary>
        protected async void OnSelectedChangeExistingTemplate(ChangeEventArgs e)
        {
            var intValue = int.Parse(e.Value.ToString());

            existingSelectedTemplate = templates.FirstOrDefault(x => x.Number == intValue);
            existingQuestionList = await Http.GetFromJsonAsync<QuestionListModel>($"api/GetTemplateQuestions?id={existingSelectedTemplate.Number}");
            // Moves the selection to the new template's first question, or to 0 when it has none,
            // which keeps AddExistingQuestion a no-op for an empty template.
            this.SelectedTemplateQuestionId = existingQuestionList.Questions.FirstOrDefault()?.TemplateQuestionId ?? 0;
            this.StateHasChanged();
        }

        /// <summary>
        /// Option values are TemplateQuestionIds written by BuildExistingQuestionWindow.
        /// </summary>
        protected void OnSelectedChangeForTemplateQuestion(ChangeEventArgs e)
        {
            var intValue = int.Parse(e.Value.ToString());
            this.SelectedTemplateQuestionId = intValue;
        }

        /// <summary>
        /// Copies the chosen question's headings, texts and mandatory flag into the editing buffer
        /// and opens the normal question window. The buffer's TemplateQuestionId is 0, so
        /// submitting adds a new question to selectedTemplate instead of editing the source
        /// question.
        /// </summary>
        protected void AddExistingQuestion()
        {
            if (this.SelectedTemplateQuestionId != 0)
            {
                // Closes the picker window and then opens the question window at the end of the
                // method, so the two modal windows are never open together.
                this.CreateExistingQuestionWindowVisible = false;
                Questions.Clear();

                // These are deferred queries; they are evaluated in the loops below against
                // existingQuestionList as it is at that moment.
                var headings = existingQuestionList.QuestionsHeading.Where(x => x.TemplateQuestionId == this.SelectedTemplateQuestionId);
                var texts = existingQuestionList.QuestionsText.Where(x => x.TemplateQuestionId == this.SelectedTemplateQuestionId);

                // One buffer entry per configured language is created first. A language with no
                // stored heading or text keeps empty fields, and translations for LCIDs not in
                // LangManager.Languages are skipped because their lookup returns null.
                foreach (Language language in LangManager.Languages)
                {
                    Questions.Add(new Question
                    {
                        LanguageID = language.LCID,
                        TemplateQuestionId = 0
                    });
                }

                foreach (var heading in headings)
                {
                    var selectedQuestion = Questions.FirstOrDefault(x => x.LanguageID == heading.LanguageID);

                    if (selectedQuestion != null)
                    {
                        selectedQuestion.QuestionHeading = heading.QuestionHeading;
                    }
                }

                foreach (var text in texts)
                {
                    var selectedQuestion = Questions.FirstOrDefault(x => x.LanguageID == text.LanguageID);

                    if (selectedQuestion != null)
                    {
                        selectedQuestion.QuestionText = text.QuestionText;
                    }
                }

                // Falls back to not mandatory when the source question row is not found.
                var selectedExistingQuestion = existingQuestionList.Questions.FirstOrDefault(x => x.TemplateQuestionId == this.SelectedTemplateQuestionId);

                if (selectedExistingQuestion != null)
                {
                    this.IsMandatory = selectedExistingQuestion.IsMandatory;
                }
                else
                {
                    this.IsMandatory = false;
                }

                this.ActiveTabIndex = 0;
                this.CreateQuestionWindowVisible = true;
            }
        }

        /// <summary>
        /// Posts the whole questionList, including rows flagged IsDeleted and rows with negative
        /// placeholder ids, then reloads the list from the server. EnsureSuccessStatusCode throws
        /// HttpRequestException for a non-success status. That reaches the catch, shows the error,
        /// and leaves PendingChanges set.
        /// </summary>
        protected async void SaveQuestions()
        {
            try
            {
                var response = await Http.PostAsJsonAsync("api/LinkQuestionWithTemplate", questionList, ProgramVariables.jsonOptions);
                response.EnsureSuccessStatusCode();
                PendingChanges = false;
                Notify.ShowSuccessNotification($"{Loc["QuestionSaved"]}");
                questionList = await Http.GetFromJsonAsync<QuestionListModel>($"api/GetTemplateQuestions?id={selectedTemplate.Number}");
            }
            catch (HttpRequestException)
            {
                Notify.ShowErrorNotification("Questions could not be saved.");
            }
            // Needed on both paths because this async void handler runs past the single re-render
            // its EventCallback triggers.
            this.StateHasChanged();
        }
        /// <summary>
        /// Returns Task, so the EventCallback awaits it and re-renders after the dialog closes. The
        /// prompt names the question by its heading in the currently selected language.
        /// </summary>
        protected async Task DeleteQuestion(QuestionsModel question)
        {
            var heading = questionList.QuestionsHeading.FirstOrDefault(x => x.TemplateQuestionId == question.TemplateQuestionId
                    && x.LanguageID == LangManager.SelectedLanguage.LCID);
            var dialogResponse = await Dialogs.ConfirmAsync($"{Loc["QuestionDeleteConfirmText"]} '{heading.QuestionHeading}'?",
                        Loc["QuestionDeleteConfirmHeader"]);

            if(dialogResponse)
            {
                // Deletion is only a flag on the local row. BuildQuestionCard hides flagged rows,
                // and the flag goes to the server on the next save.
                var deletedQuestion = questionList.Questions.FirstOrDefault(x => x.TemplateQuestionId == question.TemplateQuestionId);
                if(deletedQuestion != null)
                {
                    deletedQuestion.IsDeleted = true;
                }

                PendingChanges = true;
                Notify.ShowSuccessNotification($"{Loc["QuestionDeleted"]}");
            }
        }

        /// <summary>
        /// Fills the buffer with entries carrying the question's own TemplateQuestionId. Because
        /// that id is non-zero, submitting updates the rows in place, even for an unsaved question
        /// with a placeholder id such as -1, so it is not added a second time.
        /// </summary>
        protected void EditQuestion(QuestionsModel question)
        {
            Questions.Clear();

            var headings = questionList.QuestionsHeading.Where(x => x.TemplateQuestionId == question.TemplateQuestionId);
            var texts = questionList.QuestionsText.Where(x => x.TemplateQuestionId == question.TemplateQuestionId);
            

            foreach (Language language in LangManager.Languages)
            {
                Questions.Add(new Question
                {
                    LanguageID = language.LCID,
                    TemplateQuestionId = question.TemplateQuestionId
                });
            }

            foreach (var heading in headings)
            {
                var selectedQuestion = Questions.FirstOrDefault(x => x.LanguageID == heading.LanguageID);

                if (selectedQuestion != null)
                {
                    selectedQuestion.QuestionHeading = heading.QuestionHeading;
                }
            }

            foreach (var text in texts)
            {
                var selectedQuestion = Questions.FirstOrDefault(x => x.LanguageID == text.LanguageID);

                if (selectedQuestion != null)
                {
                    selectedQuestion.QuestionText = text.QuestionText;
                }
            }

            // Editing starts from the question's current mandatory flag; the switch in every
            // language tab shares this one value.
            this.IsMandatory = question.IsMandatory;
            this.ActiveTabIndex = 0;
            this.CreateQuestionWindowVisible = true;
        }

        /// <summary>
        /// Every language tab has its own form, and all of them call this handler. Validate checks
        /// only the model of the form that was submitted, so the other languages' entries are not
        /// validated.
        /// </summary>
        void OnSubmitHandler(EditContext editContext)
        {
            if (editContext.Validate())
            {
                // The buffer always holds one entry per language, all with the same
                // TemplateQuestionId, so the first entry decides the branch.
                if(Questions.First().TemplateQuestionId != 0)
                {
                    // Update branch: only heading and text rows that already exist are
                    // overwritten. A language with no row for this question gains none here.
                    var question = questionList.Questions.FirstOrDefault(x => x.TemplateQuestionId == Questions.First().TemplateQuestionId);

                    question.IsMandatory = this.IsMandatory;
                    foreach(var item in LangManager.Languages)
                    {
                        var heading = questionList.QuestionsHeading.FirstOrDefault(x => x.LanguageID == item.LCID && x.TemplateQuestionId == question.TemplateQuestionId);
                        var text = questionList.QuestionsText.FirstOrDefault(x => x.LanguageID == item.LCID && x.TemplateQuestionId == question.TemplateQuestionId);

                        if(heading != null)
                        {
                            heading.QuestionHeading = Questions.FirstOrDefault(x => x.LanguageID == item.LCID)?.QuestionHeading;
                        }

                        if(text != null)
                        {
                            text.QuestionText = Questions.FirstOrDefault(x => x.LanguageID == item.LCID)?.QuestionText;
                        }
                    }
                }
                else
                {
                    // Create branch: adds one question row plus one text and one heading row for
                    // every language, all sharing the current placeholder id. For example, the
                    // first question created on the page gets -1 in all of them. MasterQuestionId
                    // and IsTrueFalse are set to fixed values.
                    questionList.Questions.Add(new QuestionsModel
                    {
                        TemplateQuestionId = this.tempQuestionTemplateId,
                        IsDeleted = false,
                        IsMandatory = this.IsMandatory,
                        TemplateId = selectedTemplate.Number,
                        MasterQuestionId = -1,
                        IsTrueFalse = true,
                    });

                    foreach (var item in LangManager.Languages)
                    {
                        questionList.QuestionsText.Add(new QuestionsTextModel
                        {
                            LanguageID = item.LCID,
                            QuestionText = Questions.FirstOrDefault(x => x.LanguageID == item.LCID)?.QuestionText,
                            TemplateQuestionId = this.tempQuestionTemplateId
                        });
                        questionList.QuestionsHeading.Add(new QuestionsHeadingModel
                        {
                            LanguageID = item.LCID,
                            QuestionHeading = Questions.FirstOrDefault(x => x.LanguageID == item.LCID)?.QuestionHeading,
                            TemplateQuestionId = this.tempQuestionTemplateId
                        });
                    }
                }

                // Runs after either branch, so an edit also uses up a placeholder id; ids still
                // stay unique.
                this.tempQuestionTemplateId -= 1;
                this.PendingChanges = true;
                CreateQuestionWindowVisible = false;
                Notify.ShowSuccessNotification($"{Loc["QuestionCreated"]}");
            }
        }

        /// <summary>
        /// Sequence numbers are kept in separate fixed ranges per helper (0–5, 10–23, 30–41,
        /// 50–103, 110–137, 150–170, 180–209, 220–257) so Blazor's diffing sees a stable number for
        /// each source position. New calls need unused numbers, and every Open must be matched by a
        /// Close in the same order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, SharedLoc["consentmodule"]);
                title.AddContent(3, " - ");
                title.AddContent(4, Loc["PageTitle"]);
            }));
            builder.CloseComponent();

            builder.OpenElement(5, "section");
            BuildIntroduction(builder);
            BuildTemplateSelection(builder);

            // The card is skipped entirely when Questions is null, for example after an early
            // return with no templates. The two windows below are always built, and their Visible
            // flags decide whether they show.
            if (questionList.Questions != null)
            {
                BuildQuestionCard(builder);
            }

            builder.CloseElement();

            BuildQuestionWindow(builder);
            BuildExistingQuestionWindow(builder);
        }

        /// <summary>
        /// Static header block: page heading, info line and extra text, all taken from the
        /// localizers.
        /// </summary>
        private void BuildIntroduction(RenderTreeBuilder builder)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "mt-4");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "row");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "col-xl-12");

            builder.OpenElement(16, "h1");
            builder.AddContent(17, SharedLoc["consentmodule"]);
            builder.CloseElement();

            builder.OpenElement(18, "p");
            builder.AddAttribute(19, "class", "title-desc");
            builder.AddMarkupContent(20, "<i class=\"fas fa-info-circle mr-2\"></i>\n");
            builder.AddContent(21, Loc["QuestionsInfo"]);
            builder.CloseElement();

            builder.OpenElement(22, "p");
            builder.AddContent(23, Loc["ExtraInfo"]);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The select has no bound value, so the browser first shows its first option, which
        /// matches selectedTemplate being the first template after loading.
        /// </summary>
        private void BuildTemplateSelection(RenderTreeBuilder builder)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "row");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "col-xl-4 mb-3");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "input-group");
            builder.OpenElement(36, "select");
            builder.AddAttribute(37, "class", "custom-select");
            // OnSelectedChange is passed as a method group, so the callback invokes the async void
            // method without awaiting it.
            builder.AddAttribute(38, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSelectedChange));

            if (templates != null)
            {
                foreach (var template in templates)
                {
                    builder.OpenElement(39, "option");
                    builder.AddAttribute(40, "value", template.Number);
                    builder.AddContent(41, template.Template);
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Question card: header with the template name and the add buttons, one item per
        /// non-deleted question (or a "no records" panel), and a footer with save and reset.
        /// </summary>
        private void BuildQuestionCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "row");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "col-xl-12");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "card consent-first-custom");

            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "card-header");
            builder.OpenElement(58, "label");
            builder.AddAttribute(59, "class", "pt-2");
            builder.OpenElement(60, "strong");
            builder.AddContent(61, Loc["QuestionsOn"]);
            builder.AddContent(62, " '");
            builder.AddContent(63, selectedTemplate?.Template);
            builder.AddContent(64, "'");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(65, "button");
            builder.AddAttribute(66, "type", "button");
            builder.AddAttribute(67, "class", "btn btn-secondary float-right text-uppercase mb-2 ml-1 mr-2");
            // Opens an empty buffer with TemplateQuestionId 0 on every entry, which
            // OnSubmitHandler treats as a new question.
            builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddQuestion()));
            builder.AddContent(69, SharedLoc["add"]);
            builder.CloseElement();

            builder.OpenElement(70, "button");
            builder.AddAttribute(71, "type", "button");
            builder.AddAttribute(72, "class", "btn btn-secondary float-right text-uppercase mb-2 ml-1 mr-2");
            // Only shows the window. Its content uses existingQuestionList as last loaded, which
            // by default is the first template's questions.
            builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { CreateExistingQuestionWindowVisible = true; }));
            builder.AddContent(74, SharedLoc["addexisting"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "card-body");
            builder.OpenElement(77, "p");
            builder.AddAttribute(78, "class", "card-text");
            builder.AddContent(79, Loc["PageHeading"]);
            builder.CloseElement();

            // Items look up headings and texts by the selected language, so all of these must be
            // present. If any is null the "no records" panel shows instead; a non-null but empty
            // Questions list renders neither.
            if (questionList != null && questionList.Questions != null && questionList.QuestionsHeading != null
                && questionList.QuestionsText != null && LangManager.SelectedLanguage != null)
            {
                foreach (var question in questionList.Questions.Where(x => !x.IsDeleted))
                {
                    BuildQuestionItem(builder, question);
                }
            }
            else
            {
                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", "card mb-3");
                builder.OpenElement(82, "div");
                builder.AddAttribute(83, "class", "card-body");
                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "row");
                builder.OpenElement(86, "div");
                builder.AddAttribute(87, "class", "col-sm-12 col-md-12 mt-3");
                builder.OpenElement(88, "p");
                builder.AddAttribute(89, "class", "text-uppercase text-danger text-center");
                builder.OpenElement(90, "strong");
                builder.AddContent(91, SharedLoc["norecordsfound"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "card-footer text-muted");
            builder.OpenElement(94, "button");
            builder.AddAttribute(95, "class", "btn btn-secondary custom-save-btn float-right mr-2");
            builder.AddAttribute(96, "type", "button");
            // SaveQuestions is async void and is called without being awaited; it triggers its own
            // re-render when it finishes.
            builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveQuestions()));
            builder.AddContent(98, SharedLoc["save"]);
            builder.CloseElement();

            builder.OpenElement(99, "button");
            builder.AddAttribute(100, "class", "btn btn-secondary custom-cancel-btn float-right mr-2");
            builder.AddAttribute(101, "type", "button");
            builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Notify.ShowInfoNotification("Questions has been reset.")));
            builder.AddContent(103, SharedLoc["reset"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Shows one question's heading and text in the selected language. The null-conditional
        /// lookups render nothing for a missing translation, and an asterisk marks mandatory
        /// questions.
        /// </summary>
        private void BuildQuestionItem(RenderTreeBuilder builder, QuestionsModel question)
        {
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "card mb-3");
            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "card-body");
            builder.OpenElement(114, "div");
            builder.AddAttribute(115, "class", "row");

            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "col-sm-12 col-md-9");
            builder.OpenElement(118, "p");
            builder.AddAttribute(119, "class", "text-uppercase");
            builder.OpenElement(120, "strong");
            builder.AddContent(121, questionList.QuestionsHeading.FirstOrDefault(x => x.TemplateQuestionId == question.TemplateQuestionId
                && x.LanguageID == LangManager.SelectedLanguage.LCID)?.QuestionHeading);
            if (question.IsMandatory)
            {
                builder.AddMarkupContent(122, "<span class=\"fa-asterisk fas text-danger ml-1\"></span>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(123, "<br>\n");
            builder.OpenElement(124, "span");
            builder.AddAttribute(125, "class", "consent-font-normal");
            builder.AddContent(126, questionList.QuestionsText.FirstOrDefault(x => x.TemplateQuestionId == question.TemplateQuestionId
                && x.LanguageID == LangManager.SelectedLanguage.LCID)?.QuestionText);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "col-sm-12 col-md-3 consent-custom-btn");
            builder.OpenElement(129, "a");
            // Each lambda captures the question of its own loop iteration, so delete and edit act
            // on the right row.
            builder.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteQuestion(question)));
            builder.AddMarkupContent(131, "<i class=\"fas fa-times-circle mr-1 ml-2 float-right\"></i>");
            builder.CloseElement();

            builder.OpenElement(132, "button");
            builder.AddAttribute(133, "type", "button");
            builder.AddAttribute(134, "class", "btn btn-bluish float-right text-uppercase mb-2 ml-1 mr-2");
            builder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditQuestion(question)));
            builder.AddMarkupContent(136, "<i class=\"fas fa-edit mr-1\"></i>");
            builder.AddContent(137, SharedLoc["edit"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Visible and VisibleChanged form a two-way binding, so closing the window from its Close
        /// action resets CreateQuestionWindowVisible. The tab strip builds one tab per language,
        /// titled with its Culture, and each tab holds its own form.
        /// </summary>
        private void BuildQuestionWindow(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikWindow>(150);
            builder.AddComponentParameter(151, "Width", "40%");
            builder.AddComponentParameter(152, "Height", "40%");
            builder.AddComponentParameter(153, "Modal", true);
            builder.AddComponentParameter(154, "Draggable", false);
            builder.AddComponentParameter(155, "Visible", CreateQuestionWindowVisible);
            builder.AddComponentParameter(156, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => CreateQuestionWindowVisible = value));
            builder.AddComponentParameter(157, "WindowTitle", (RenderFragment)(title =>
            {
                title.OpenElement(158, "strong");
                title.AddContent(159, Loc["CreateNewQuestion"]);
                title.CloseElement();
            }));
            builder.AddComponentParameter(160, "WindowActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<WindowAction>(161);
                actions.AddComponentParameter(162, "Name", "Close");
                actions.CloseComponent();
            }));
            builder.AddComponentParameter(163, "WindowContent", (RenderFragment)(content =>
            {
                content.OpenComponent<TelerikTabStrip>(164);
                content.AddComponentParameter(165, "ActiveTabIndex", ActiveTabIndex);
                content.AddComponentParameter(166, "ActiveTabIndexChanged", EventCallback.Factory.Create<int>(this, value => ActiveTabIndex = value));
                content.AddComponentParameter(167, "ChildContent", (RenderFragment)(tabs =>
                {
                    foreach (var item in LangManager.Languages)
                    {
                        tabs.OpenComponent<TabStripTab>(168);
                        tabs.AddComponentParameter(169, "Title", item.Culture);
                        // The foreach variable is new on each iteration, so each tab's form gets
                        // its own language item.
                        tabs.AddComponentParameter(170, "ChildContent", (RenderFragment)(tab => BuildQuestionForm(tab, item)));
                        tabs.CloseComponent();
                    }
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The form's model is this language's buffer entry, found by LCID. The Field names must
        /// match Question property names for the form items to bind.
        /// </summary>
        private void BuildQuestionForm(RenderTreeBuilder builder, Language item)
        {
            builder.OpenComponent<TelerikForm>(180);
            builder.AddComponentParameter(181, "Model", Questions.FirstOrDefault(x => x.LanguageID == item.LCID));
            builder.AddComponentParameter(182, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, OnSubmitHandler));
            builder.AddComponentParameter(183, "FormValidation", (RenderFragment)(validation =>
            {
                validation.OpenComponent<DataAnnotationsValidator>(184);
                validation.CloseComponent();
            }));
            builder.AddComponentParameter(185, "FormItems", (RenderFragment)(items =>
            {
                items.OpenComponent<FormItem>(186);
                items.AddComponentParameter(187, "Field", "QuestionHeading");
                items.AddComponentParameter(188, "LabelText", (string)Loc["QuestionHeadline"]);
                items.CloseComponent();

                items.OpenComponent<FormItem>(189);
                items.AddComponentParameter(190, "Field", "QuestionText");
                items.AddComponentParameter(191, "LabelText", (string)Loc["QuestionText"]);
                items.CloseComponent();

                items.OpenComponent<FormItem>(192);
                items.AddComponentParameter(193, "Template", (RenderFragment)(template =>
                {
                    template.OpenElement(194, "label");
                    template.AddAttribute(195, "for", "mandatory");
                    template.AddContent(196, Loc["QuestionMandatory"]);
                    template.CloseElement();
                    template.AddMarkupContent(197, "<br>\n");

                    template.OpenComponent<TelerikSwitch<bool>>(198);
                    template.AddComponentParameter(199, "OnLabel", (string)SharedLoc["yes"]);
                    template.AddComponentParameter(200, "OffLabel", (string)SharedLoc["no"]);
                    // The mandatory switch binds to the page-level IsMandatory, not to the
                    // per-language model, so changing it in one tab changes it in all of them.
                    template.AddComponentParameter(201, "Value", IsMandatory);
                    template.AddComponentParameter(202, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => IsMandatory = value));
                    // Blazor input components expect this expression next to Value and
                    // ValueChanged to identify the bound field.
                    template.AddComponentParameter(203, "ValueExpression", (Expression<Func<bool>>)(() => IsMandatory));
                    template.CloseComponent();
                }));
                items.CloseComponent();
            }));
            builder.AddComponentParameter(204, "FormButtons", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<TelerikButton>(205);
                // A submit-type button sends the enclosing form's OnSubmit, which runs
                // OnSubmitHandler with that form's EditContext.
                buttons.AddComponentParameter(206, "ButtonType", ButtonType.Submit);
                buttons.AddComponentParameter(207, "ThemeColor", "primary");
                buttons.AddComponentParameter(208, "ChildContent", (RenderFragment)(label => label.AddContent(209, SharedLoc["save"])));
                buttons.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Picker window: a template dropdown that reloads existingQuestionList, a question
        /// dropdown listing that template's questions by heading in the selected language, and a
        /// save button that runs AddExistingQuestion.
        /// </summary>
        private void BuildExistingQuestionWindow(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikWindow>(220);
            builder.AddComponentParameter(221, "Width", "40%");
            builder.AddComponentParameter(222, "Height", "40%");
            builder.AddComponentParameter(223, "Modal", true);
            builder.AddComponentParameter(224, "Draggable", false);
            builder.AddComponentParameter(225, "Visible", CreateExistingQuestionWindowVisible);
            builder.AddComponentParameter(226, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => CreateExistingQuestionWindowVisible = value));
            builder.AddComponentParameter(227, "WindowTitle", (RenderFragment)(title =>
            {
                title.OpenElement(228, "strong");
                title.AddContent(229, Loc["AddExistingQuestion"]);
                title.CloseElement();
            }));
            builder.AddComponentParameter(230, "WindowActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<WindowAction>(231);
                actions.AddComponentParameter(232, "Name", "Close");
                actions.CloseComponent();
            }));
            builder.AddComponentParameter(233, "WindowContent", (RenderFragment)(content =>
            {
                // Renders an empty window body when the existing list has no Questions collection.
                if (existingQuestionList.Questions == null)
                {
                    return;
                }

                content.OpenElement(234, "div");
                content.AddAttribute(235, "class", "input-group");
                content.OpenElement(236, "select");
                content.AddAttribute(237, "class", "custom-select");
                content.AddAttribute(238, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSelectedChangeExistingTemplate));
                foreach (var template in templates)
                {
                    content.OpenElement(239, "option");
                    content.AddAttribute(240, "value", template.Number);
                    content.AddContent(241, template.Template);
                    content.CloseElement();
                }
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(242, "div");
                content.AddAttribute(243, "class", "input-group mt-1");
                content.OpenElement(244, "select");
                content.AddAttribute(245, "class", "custom-select");
                content.AddAttribute(246, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSelectedChangeForTemplateQuestion));
                // Blazor leaves out the disabled attribute when the value is false, so the
                // dropdown is disabled only when the chosen template has no questions.
                content.AddAttribute(247, "disabled", existingQuestionList.Questions.Count == 0);
                foreach (var question in existingQuestionList.Questions)
                {
                    content.OpenElement(248, "option");
                    content.AddAttribute(249, "value", question.TemplateQuestionId);
                    content.AddContent(250, existingQuestionList.QuestionsHeading.FirstOrDefault(x => x.TemplateQuestionId == question.TemplateQuestionId
                        && x.LanguageID == LangManager.SelectedLanguage.LCID)?.QuestionHeading);
                    content.CloseElement();
                }
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(251, "div");
                content.AddAttribute(252, "class", "input-group mt-1");
                content.OpenElement(253, "button");
                content.AddAttribute(254, "class", "btn btn-secondary custom-save-btn");
                content.AddAttribute(255, "type", "button");
                content.AddAttribute(256, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddExistingQuestion()));
                content.AddContent(257, SharedLoc["save"]);
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
        
        /// <summary>
        /// Removes the language-change handler added in OnInitializedAsync.
        /// </summary>
        public void Dispose()
        {
            LangManager.OnChange -= StateHasChanged;
        }
    }
}
