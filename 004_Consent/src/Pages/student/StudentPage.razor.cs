/*
 * Renders the student consent page as a card of yes/no questions in the selected language and
 * saves the answers. On start it loads the settings list and the student's question bundle unless
 * the debug setting is on, then re-renders on every language change. Radio clicks go through
 * ChangeSelectionOnQuestion, which updates the answer in place and sets the pending and
 * consent-withdrawn flags. Save runs SaveClick, which blocks on unanswered mandatory questions and
 * asks for confirmation in a modal when consent was withdrawn. Otherwise it posts through
 * SaveQuestions, which clears the flags on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ConsentModule.Components;
using ConsentModule.Managers;
using ConsentModule.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using System.Net.Http.Json;
using ConsentModule.Localization;
using System.Text.Json;
using Blazored.LocalStorage;

namespace ConsentModule.Pages.student
{
    [Route("/studentpage")]
    public class StudentPage : ComponentBase, IDisposable
    {        
        /// <summary>
        /// Http serves both loading and posting, and LangManager supplies the selected language
        /// whose LCID drives every wording lookup in BuildRenderTree.
        /// </summary>
        [Inject] HttpClient Http { get; set; }
        [Inject] IConfiguration Config { get; set; }
        [Inject] LanguageManager LangManager { get; set; }
        [Inject] NotificationManager Notify { get; set; }
        [Inject] IStringLocalizer<LanguageStrings> SharedLoc { get; set; }
        [Inject] IStringLocalizer<StudentPage> Loc { get; set; } 

        /// <summary>
        /// Both modal flags are read only by BuildRenderTree, which turns them into the modal's
        /// show class and display style; setting one and re-rendering is what opens or closes a
        /// modal.
        /// </summary>
        public bool ShowPendingChangesModal { get; set; }

        public bool ShowNoConsentModal { get; set; }

        /// <summary>
        /// Set when an answer actually changes and cleared only after a successful save.
        /// </summary>
        public bool HasPendingChanges { get; set; }

        /// <summary>
        /// True once any answer has gone from yes to no since the last successful save; SaveClick
        /// then asks for confirmation instead of posting at once.
        /// </summary>
        public bool HasConsentChanged { get; set; }

        /// <summary>
        /// Starts empty so BuildRenderTree can run before loading finishes or when loading is
        /// skipped; the settings lookup then finds nothing and the info text is left out.
        /// </summary>
        private List<Settings> settings = new List<Settings>();

        /// <summary>
        /// Empty lists and name let the first render, which happens before the awaited requests
        /// complete, loop and look up without null checks.
        /// </summary>
        public QuestionListModel QuestionList { get; set; } = new QuestionListModel()
        {
            Questions = new List<QuestionsModel>(),
            QuestionsHeading = new List<QuestionsHeadingModel>(),
            QuestionsOption = new List<QuestionsOptionModel>(),
            QuestionsText = new List<QuestionsTextModel>(),
            StudentName = ""
        };

        public void Dispose()
        {
            // Removes the handler added in OnInitializedAsync so the language manager stops
            // calling into this component once it is gone.
            LangManager.OnChange -= StateHasChanged;
        }

        protected override async Task OnInitializedAsync()
        {
            // Convert.ToBoolean returns false for a missing key, so data is loaded unless the
            // debug setting is present and true; a value other than true or false throws
            // FormatException.
            if (!Convert.ToBoolean(Config["debug"]))
            {
                settings = await Http.GetFromJsonAsync<List<Settings>>("api/GetSettings");
                // The loaded bundle replaces the placeholder; this same object is later edited by
                // ChangeSelectionOnQuestion and posted back by SaveQuestions.
                QuestionList = await Http.GetFromJsonAsync<QuestionListModel>("api/GetStudentQuestions");
            }
            // A language change re-renders the page, and BuildRenderTree then picks headings,
            // texts and settings for the new LCID.
            LangManager.OnChange += StateHasChanged;
        }

        /// <summary>
        /// Example: the answer is true and the student picks no, so HasConsentChanged and
        /// HasPendingChanges both become true and the answer becomes false. Picking no on an
        /// unanswered (null) question sets only HasPendingChanges. Picking the option already held
        /// changes nothing.
        /// </summary>
        protected void ChangeSelectionOnQuestion(QuestionsModel question, bool selectedValue)
        {
            // Only a move away from a previous yes counts as withdrawn consent; the flag is not
            // cleared here, so picking yes again before saving still leads to the confirmation
            // modal.
            if(question.TrueFalseAnswer ==true && selectedValue== false)
            {
                HasConsentChanged = true;
            }

            // Comparing the nullable answer with the picked value keeps a repeated click on the
            // current option from marking the page as changed.
            if (question.TrueFalseAnswer != selectedValue)
            {
                question.TrueFalseAnswer = selectedValue;
                HasPendingChanges = true;
            }
        }

        protected async Task SaveClick()
        {
            // Any mandatory question still null stops the save before the consent check, so
            // neither a post nor the confirmation modal happens until it is answered.
            if (QuestionList.Questions.Where(x => x.IsMandatory && x.TrueFalseAnswer==null).Any())
            {
                Notify.ShowErrorNotification(Loc["QuestionMandatory"]);
                return;
            }

            // With a withdrawal, the modal's own Save button calls SaveQuestions later; without
            // one the answers are posted straight away.
            if (HasConsentChanged)
            {
                ShowNoConsentModal = true;
            }
            else
            {
                await SaveQuestions();
            }
        }

        /// <summary>
        /// Posts the whole QuestionListModel, whether called from SaveClick or from the no-consent
        /// modal's Save button.
        /// </summary>
        protected async Task SaveQuestions()
        {
            try
            {
                var response = await Http.PostAsJsonAsync("api/SaveStudentQuestions", QuestionList, ProgramVariables.jsonOptions);
                // Throws HttpRequestException for a non-success status, so the success
                // notification only follows a 2xx response.
                response.EnsureSuccessStatusCode();
                Notify.ShowSuccessNotification(Loc["QuestionSaved"]);
            }
            catch (HttpRequestException ex)
            {
                Notify.ShowErrorNotification(ex.Message);
                // Returning here leaves modals and flags as they were, so the student can retry;
                // only HttpRequestException is caught, other exceptions leave the method.
                return;
            }
            // Reached only after a successful post: closing both modals and clearing both flags
            // marks the current answers as the saved state.
            ShowNoConsentModal = false;
            ShowPendingChangesModal = false;
            HasPendingChanges = false;
            HasConsentChanged = false;
        }

        /// <summary>
        /// Builds the markup by hand. Each sequence number is a fixed constant tied to its place in
        /// this method, which lets the renderer match elements between renders. New calls therefore
        /// need their own unused literal numbers, not computed ones. Numbers inside the question
        /// loop repeat for each question.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Settings row for the selected language, or null when the list is empty or has no row
            // with that LCID; both the info text and the no-consent alert come from it.
            var selectedSettings = settings.FirstOrDefault(x => x.LCID == LangManager.SelectedLanguage.LCID);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-xl-12");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card consent-first-custom");

            // Header with greeting
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-header");
            builder.OpenElement(6, "label");
            builder.AddAttribute(7, "class", "pt-2");
            builder.OpenElement(8, "strong");
            builder.AddContent(9, Loc["welcome"]);
            builder.AddContent(10, " ");
            builder.AddContent(11, QuestionList.StudentName);
            builder.AddContent(12, "!");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Body with info text and questions
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "card-body");
            builder.OpenElement(15, "p");
            builder.AddAttribute(16, "class", "card-text");
            builder.AddContent(17, Loc["welcomelabel"]);
            builder.CloseElement();
            builder.AddMarkupContent(18, "<br>");
            builder.OpenElement(19, "p");
            builder.AddAttribute(20, "class", "title-desc");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "row");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "col-sm-12");
            // Info text appears only when a settings row exists for the current language.
            if (settings.Count > 0 && selectedSettings != null)
            {
                builder.OpenElement(25, "span");
                builder.AddAttribute(26, "style", "white-space: pre-line");
                // Cast to MarkupString, so the configured info text is inserted as HTML rather
                // than encoded text; pre-line keeps its line breaks.
                builder.AddContent(27, (MarkupString)selectedSettings.InfoText);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Shown in debug mode, before loading completes, and whenever the server returns no
            // questions.
            if (QuestionList.Questions.Count == 0)
            {
                builder.OpenElement(28, "p");
                builder.AddAttribute(29, "class", "card-text");
                builder.AddContent(30, Loc["noquestionforstudent"]);
                builder.CloseElement();
            }
            builder.AddMarkupContent(31, "<br>");

            foreach (var question in QuestionList.Questions)
            {
                // Wording is matched on both TemplateQuestionId and the selected LCID; the first
                // match wins, and a missing row yields null, which the ?. below turns into empty
                // content.
                var heading = QuestionList.QuestionsHeading.FirstOrDefault(x => x.TemplateQuestionId == question.TemplateQuestionId && x.LanguageID == LangManager.SelectedLanguage.LCID);
                var text = QuestionList.QuestionsText.FirstOrDefault(x => x.TemplateQuestionId == question.TemplateQuestionId && x.LanguageID == LangManager.SelectedLanguage.LCID);
                // The shared name makes the browser treat both inputs as one group, and distinct
                // ids let each label's for attribute target its input. Example: TemplateQuestionId
                // 7 gives name questionRadio_7 and ids questionRadio_yes_7 and questionRadio_no_7.
                var radioName = "questionRadio_" + question.TemplateQuestionId;
                var yesId = "questionRadio_yes_" + question.TemplateQuestionId;
                var noId = "questionRadio_no_" + question.TemplateQuestionId;

                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "row");

                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "col-sm-12 col-md-6");
                builder.OpenElement(36, "p");
                builder.AddAttribute(37, "class", "text-uppercase");
                builder.OpenElement(38, "strong");
                builder.AddContent(39, heading?.QuestionHeading);
                // Marks the same questions SaveClick requires an answer for.
                if (question.IsMandatory)
                {
                    builder.AddMarkupContent(40, "<span class=\"fa-asterisk fas text-danger ml-1\"></span>");
                }
                builder.CloseElement();
                builder.AddMarkupContent(41, "<br>");
                builder.OpenElement(42, "span");
                builder.AddAttribute(43, "class", "consent-font-normal");
                builder.AddContent(44, text?.QuestionText);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Only true/false questions get yes and no inputs; others show heading and text
                // alone.
                if (question.IsTrueFalse)
                {
                    builder.OpenElement(45, "div");
                    builder.AddAttribute(46, "class", "col-sm-12 col-md-6");

                    // Yes option
                    builder.OpenElement(47, "div");
                    builder.AddAttribute(48, "class", "custom-control custom-radio custom-control-inline");
                    builder.OpenElement(49, "input");
                    builder.AddAttribute(50, "type", "radio");
                    builder.AddAttribute(51, "name", radioName);
                    builder.AddAttribute(52, "id", yesId);
                    builder.AddAttribute(53, "class", "custom-control-input");
                    // Checked state comes from the stored answer, so a null answer leaves both
                    // options unchecked.
                    builder.AddAttribute(54, "checked", question.TrueFalseAnswer == true);
                    // The lambda captures this iteration's question, and because the callback's
                    // receiver is this component, it re-renders after the handler runs.
                    builder.AddAttribute(55, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ChangeSelectionOnQuestion(question, true)));
                    builder.CloseElement();
                    builder.OpenElement(56, "label");
                    builder.AddAttribute(57, "for", yesId);
                    builder.AddAttribute(58, "class", "custom-control-label");
                    builder.AddContent(59, SharedLoc["yes"]);
                    builder.CloseElement();
                    builder.CloseElement();

                    // No option
                    builder.OpenElement(60, "div");
                    builder.AddAttribute(61, "class", "custom-control custom-radio custom-control-inline");
                    builder.OpenElement(62, "input");
                    builder.AddAttribute(63, "type", "radio");
                    builder.AddAttribute(64, "name", radioName);
                    builder.AddAttribute(65, "id", noId);
                    builder.AddAttribute(66, "class", "custom-control-input");
                    builder.AddAttribute(67, "checked", question.TrueFalseAnswer == false);
                    builder.AddAttribute(68, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ChangeSelectionOnQuestion(question, false)));
                    builder.CloseElement();
                    builder.OpenElement(69, "label");
                    builder.AddAttribute(70, "for", noId);
                    builder.AddAttribute(71, "class", "custom-control-label");
                    builder.AddContent(72, SharedLoc["no"]);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            // Footer with buttons
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "card-footer text-muted");
            builder.OpenElement(75, "button");
            builder.AddAttribute(76, "class", "btn btn-secondary custom-save-btn float-right mr-2");
            builder.AddAttribute(77, "type", "button");
            builder.AddAttribute(78, "id", "button1");
            // The callback awaits SaveClick and then re-renders, so modal flags it sets take
            // effect.
            builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveClick));
            builder.AddContent(80, SharedLoc["save"]);
            builder.CloseElement();
            builder.OpenElement(81, "button");
            builder.AddAttribute(82, "class", "btn btn-secondary custom-cancel-btn float-right mr-2");
            builder.AddAttribute(83, "type", "button");
            builder.AddAttribute(84, "id", "btnConsentReset");
            builder.AddContent(85, SharedLoc["reset"]);
            builder.CloseElement();
            builder.CloseElement();

            // Closes the card; both modals and the backdrop are rendered inside the outer column
            // div, which is closed at the end.
            builder.CloseElement();

            // Pending changes modal
            builder.OpenElement(86, "div");
            // The show class and the display style both follow ShowPendingChangesModal, so
            // visibility needs no script.
            builder.AddAttribute(87, "class", "modal fade " + (ShowPendingChangesModal ? "show" : ""));
            builder.AddAttribute(88, "tabindex", "-1");
            builder.AddAttribute(89, "role", "dialog");
            builder.AddAttribute(90, "aria-hidden", "true");
            builder.AddAttribute(91, "style", "display: " + (ShowPendingChangesModal ? "block" : "none"));
            builder.AddContent(92, ">");
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "modal-dialog modal-lg " + (ShowPendingChangesModal ? "fadeInAnimation" : ""));
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "modal-content");
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "modal-header");
            builder.AddMarkupContent(99, "<h5 class=\"modal-title\" id=\"exampleModalLabel\">{{ getlanguageStrings.unsavedChanges }}</h5>");
            builder.OpenElement(100, "button");
            builder.AddAttribute(101, "v-on:click", "closeModal");
            builder.AddAttribute(102, "type", "button");
            builder.AddAttribute(103, "class", "close");
            // Closing only clears the flag; the callback's re-render hides the modal.
            builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowPendingChangesModal = false));
            builder.AddMarkupContent(105, "<span aria-hidden=\"true\">&times;</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "modal-body");
            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "row");
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "col-xl-12");
            builder.AddContent(112, Loc["unsavedchanges"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "class", "modal-footer");
            builder.OpenElement(115, "button");
            builder.AddAttribute(116, "type", "button");
            builder.AddAttribute(117, "class", "btn btn-secondary");
            builder.AddContent(118, SharedLoc["save"]);
            builder.CloseElement();
            builder.OpenElement(119, "button");
            builder.AddAttribute(120, "type", "button");
            builder.AddAttribute(121, "class", "btn btn-secondary");
            builder.AddContent(122, SharedLoc["reset"]);
            builder.CloseElement();
            builder.OpenElement(123, "button");
            builder.AddAttribute(124, "type", "button");
            builder.AddAttribute(125, "class", "btn btn-secondary");
            builder.AddContent(126, SharedLoc["close"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // No consent confirmation modal
            builder.OpenElement(127, "div");
            // Opened by SaveClick when consent was withdrawn; shown and hidden the same way as the
            // modal above.
            builder.AddAttribute(128, "class", "modal fade bd-example-modal-lg1 " + (ShowNoConsentModal ? "show" : ""));
            builder.AddAttribute(129, "tabindex", "-1");
            builder.AddAttribute(130, "role", "dialog");
            builder.AddAttribute(131, "aria-labelledby", "myLargeModalLabel");
            builder.AddAttribute(132, "aria-hidden", "true");
            builder.AddAttribute(133, "style", "display: " + (ShowNoConsentModal ? "block" : "none"));
            builder.OpenElement(134, "div");
            builder.AddAttribute(135, "class", "modal-dialog modal-lg");
            builder.OpenElement(136, "div");
            builder.AddAttribute(137, "class", "modal-content");
            builder.OpenElement(138, "div");
            builder.AddAttribute(139, "class", "modal-header");
            builder.OpenElement(140, "h5");
            builder.AddAttribute(141, "class", "modal-title");
            builder.AddAttribute(142, "id", "exampleModalLabel");
            builder.AddContent(143, Loc["noconsentheader"]);
            builder.CloseElement();
            builder.AddMarkupContent(144, "<button v-on:click=\"closeModal\" type=\"button\" class=\"close\"><span aria-hidden=\"true\">&times;</span></button>");
            builder.CloseElement();
            builder.OpenElement(145, "div");
            builder.AddAttribute(146, "class", "modal-body");
            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "row");
            builder.OpenElement(149, "div");
            builder.AddAttribute(150, "class", "col-xl-12");
            // Alert text for the current language, inserted as HTML like the info text.
            builder.AddContent(151, (MarkupString)selectedSettings?.AlertForNoConsent);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(152, "div");
            builder.AddAttribute(153, "class", "modal-footer");
            builder.OpenElement(154, "button");
            builder.AddAttribute(155, "type", "button");
            builder.AddAttribute(156, "class", "btn btn-secondary");
            // Confirms by posting directly; SaveQuestions closes this modal and clears
            // HasConsentChanged only when the post succeeds.
            builder.AddAttribute(157, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveQuestions));
            builder.AddContent(158, SharedLoc["save"]);
            builder.CloseElement();
            builder.OpenElement(159, "button");
            builder.AddAttribute(160, "type", "button");
            builder.AddAttribute(161, "class", "btn btn-secondary");
            // Dismisses without saving; HasConsentChanged stays set, so the next Save opens this
            // modal again.
            builder.AddAttribute(162, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowNoConsentModal = false));
            builder.AddContent(163, SharedLoc["close"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // One backdrop serves whichever modal is open.
            if (ShowNoConsentModal || ShowPendingChangesModal)
            {
                builder.AddMarkupContent(164, "<div class=\"fade modal-backdrop show\"></div>");
            }

            builder.CloseElement();
        }

    }
}
