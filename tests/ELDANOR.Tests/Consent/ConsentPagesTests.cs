/*
 * bUnit tests that render the consent pages and the app with the services registered as the app
 * registers them, a fake HTTP handler that answers by path and query, and a notification manager
 * that records every text. Each test changes the in-memory configuration or the handler's answers
 * before rendering, then drives the markup and checks what was shown, what was posted and what was
 * notified. The handler records each request with its body, and Posted reads back the single POST
 * to a given path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Bunit;
using Bunit.TestDoubles;
using ConsentModule.Managers;
using ConsentModule.Models;
using ConsentModule.Pages;
using ConsentModule.Pages.student;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Telerik.Blazor.Components;
using Xunit;

namespace ELDANOR.Tests.Consent
{
    // The consent pages through their own code, with the services registered as ConsentModule's Program registers them;
    // the API answers come from the test's own data (or the shipped sample-data files in debug mode).
    public class ConsentPagesTests : BunitContext
    {
        /// <summary>
        /// Web defaults use camel-case names and case-insensitive reads; the same options serialize
        /// the canned answers and read the posted bodies.
        /// </summary>
        static readonly JsonSerializerOptions Web = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        class Api : HttpMessageHandler
        {
            /// <summary>
            /// Keys are the path and query below the base address, e.g.
            /// "api/GetTemplateQuestions?id=1"; a value that is already HttpContent is sent as it
            /// is, and any other value is serialized as JSON.
            /// </summary>
            public readonly Dictionary<string, object> Answers = new Dictionary<string, object>();
            /// <summary>
            /// The body is read inside SendAsync so that it can still be read after the page's call
            /// has finished; requests without content are stored with a null body.
            /// </summary>
            public readonly List<(HttpRequestMessage Request, string Body)> Sent = new List<(HttpRequestMessage, string)>();
            public string SampleData;
            /// <summary>
            /// Every POST gets this status, whatever its path; setting it to 500 makes every save
            /// fail.
            /// </summary>
            public HttpStatusCode PostStatus = HttpStatusCode.OK;

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Sent.Add((request, request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken)));
                // PathAndQuery "/consent/api/GetTemplateQuestions?id=1" becomes
                // "api/GetTemplateQuestions?id=1", which is the form used by the Answers keys.
                var path = request.RequestUri.PathAndQuery.Substring("/consent/".Length);
                // POSTs are answered before the lookup, so Answers is only consulted for reads.
                if (request.Method == HttpMethod.Post)
                    return new HttpResponseMessage(PostStatus);
                // The path keeps its "sample-data/" prefix, so the file is read from that folder
                // under the app's wwwroot found by the constructor.
                if (path.StartsWith("sample-data/"))
                    return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(File.ReadAllText(Path.Combine(SampleData, path))) };
                // A path that has no answer gets 404, so a test sees at once when a page asks for
                // something it did not set up.
                if (!Answers.TryGetValue(path, out var answer))
                    return new HttpResponseMessage(HttpStatusCode.NotFound);
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = answer as HttpContent ?? new StringContent(JsonSerializer.Serialize(answer, Web), Encoding.UTF8, "application/json") };
            }

            /// <summary>
            /// Single requires exactly one POST to that path, so a second save or none at all makes
            /// this throw; the match uses AbsolutePath, so any query string is ignored.
            /// </summary>
            public T Posted<T>(string path) => JsonSerializer.Deserialize<T>(Sent.Single(x => x.Request.Method == HttpMethod.Post && x.Request.RequestUri.AbsolutePath == "/consent/" + path).Body, Web);
        }

        /// <summary>
        /// Success, error and info texts all go into one list in the order they are shown, so tests
        /// check only which texts appeared, not their kind.
        /// </summary>
        class Notifications : NotificationManager
        {
            public readonly List<string> Texts = new List<string>();
            public override void ShowSuccessNotification(string text) => Texts.Add(text);
            public override void ShowErrorNotification(string text) => Texts.Add(text);
            public override void ShowInfoNotification(string text) => Texts.Add(text);
        }

        readonly Api api = new Api();
        readonly Notifications notify = new Notifications();
        /// <summary>
        /// Tests change these entries before rendering, for example "debug" or "UserAccessLevel".
        /// </summary>
        readonly Dictionary<string, string> config = new Dictionary<string, string> { ["debug"] = "false" };

        public ConsentPagesTests()
        {
            // Loose mode answers JS calls that were not set up with default values, so in most
            // tests reading local storage yields null and no token.
            JSInterop.Mode = JSRuntimeMode.Loose;
            // The configuration is built by a factory the first time it is resolved, so changes a
            // test makes to the dictionary before rendering are seen by the pages.
            Services.AddSingleton<IConfiguration>(_ => new ConfigurationBuilder().AddInMemoryCollection(config).Build());
            // The base address ends with "/consent/", so relative API paths resolve under it and
            // SendAsync can strip that prefix.
            Services.AddScoped(_ => new HttpClient(api) { BaseAddress = new Uri("http://localhost/consent/") });
            Services.AddBlazoredLocalStorage();
            Services.AddTelerikBlazor();
            Services.AddLocalization(options => { options.ResourcesPath = ""; });
            // The access manager is registered by the app's own code, so the redirect tests
            // exercise the real rule that turns the configured level into access.
            ConsentModule.Program.AddUserAccessManager(Services);
            Services.AddScoped<LanguageManager>();
            // The same instance is registered, so the texts that the pages show can be read by the
            // test.
            Services.AddSingleton<NotificationManager>(notify);

            // Walks up from the test output folder until a folder that holds 004_Consent is found;
            // its wwwroot supplies the sample-data files.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "004_Consent")))
                dir = dir.Parent;
            api.SampleData = Path.Combine(dir.FullName, "004_Consent", "wwwroot");

            // Default answers: two templates, template 1 with the two questions built by
            // Questions, template 2 with empty lists, and settings for LCID 1030 and 1033.
            api.Answers["api/GetTemplates"] = new[] { new TemplatesModel { Number = 1, Template = "Students" }, new TemplatesModel { Number = 2, Template = "Trips" } };
            api.Answers["api/GetTemplateQuestions?id=1"] = Questions();
            api.Answers["api/GetTemplateQuestions?id=2"] = new QuestionListModel { Questions = new List<QuestionsModel>(), QuestionsHeading = new List<QuestionsHeadingModel>(), QuestionsText = new List<QuestionsTextModel>() };
            api.Answers["api/GetSettings"] = new[] { new Settings { LCID = 1030, InfoText = "Svar venligst", EmailSubject = "Samtykke", AlertForNoConsent = "Du trækker samtykket tilbage" },
                                                     new Settings { LCID = 1033, InfoText = "Please answer", EmailSubject = "Consent", AlertForNoConsent = "You withdraw your consent" } };
        }

        /// <summary>
        /// Builds template 1 with two yes/no questions, the first of them mandatory, each with a
        /// heading and a text for languages 1030 and 1033; the arguments set the stored answers,
        /// and null means unanswered.
        /// </summary>
        static QuestionListModel Questions(bool? pictures = null, bool? phone = null) => new QuestionListModel
        {
            StudentName = "Ann Hansen",
            Questions = new List<QuestionsModel>
            {
                new QuestionsModel { TemplateQuestionId = 1, TemplateId = 1, MasterQuestionId = 1, IsTrueFalse = true, IsMandatory = true, TrueFalseAnswer = pictures },
                new QuestionsModel { TemplateQuestionId = 2, TemplateId = 1, MasterQuestionId = 2, IsTrueFalse = true, TrueFalseAnswer = phone }
            },
            QuestionsHeading = new List<QuestionsHeadingModel>
            {
                new QuestionsHeadingModel { TemplateQuestionId = 1, LanguageID = 1030, QuestionHeading = "Billeder" },
                new QuestionsHeadingModel { TemplateQuestionId = 1, LanguageID = 1033, QuestionHeading = "Pictures" },
                new QuestionsHeadingModel { TemplateQuestionId = 2, LanguageID = 1030, QuestionHeading = "Telefonliste" },
                new QuestionsHeadingModel { TemplateQuestionId = 2, LanguageID = 1033, QuestionHeading = "Phone list" }
            },
            QuestionsText = new List<QuestionsTextModel>
            {
                new QuestionsTextModel { TemplateQuestionId = 1, LanguageID = 1030, QuestionText = "Må vi bruge billeder af dig?" },
                new QuestionsTextModel { TemplateQuestionId = 1, LanguageID = 1033, QuestionText = "May we use pictures of you?" },
                new QuestionsTextModel { TemplateQuestionId = 2, LanguageID = 1030, QuestionText = "Må vi dele dit nummer?" },
                new QuestionsTextModel { TemplateQuestionId = 2, LanguageID = 1033, QuestionText = "May we share your number?" }
            },
            QuestionsOption = new List<QuestionsOptionModel>()
        };

        [Fact]
        public void Templates_ShowsTheQuestionsOfTheFirstTemplate_SendsTheStoredToken_AndSavesTheList()
        {
            // Only this local storage key is set up; every request must then carry its value in
            // the Eldanor-Token header.
            JSInterop.Setup<string>("localStorage.getItem", "eldanor-consent-token").SetResult("token-1");

            var cut = Render<Templates>();

            cut.WaitForAssertion(() => Assert.Contains("Billeder", cut.Markup));
            Assert.Contains("Må vi bruge billeder af dig?", cut.Markup);
            Assert.Equal(new[] { "Students", "Trips" }, cut.FindAll("section select option").Select(x => x.TextContent));
            Assert.All(api.Sent, x => Assert.Equal("token-1", x.Request.Headers.GetValues("Eldanor-Token").Single()));

            cut.Find("button.custom-save-btn").Click();

            // The save runs asynchronously, so the test waits for the notification before it reads
            // the POST.
            cut.WaitForAssertion(() => Assert.Contains("The questions have been saved", notify.Texts));
            var saved = api.Posted<QuestionListModel>("api/LinkQuestionWithTemplate");
            // The posted list keeps both question ids and the headings of both languages.
            Assert.Equal(new[] { 1, 2 }, saved.Questions.Select(x => x.TemplateQuestionId));
            Assert.Equal("Phone list", saved.QuestionsHeading.Single(x => x.TemplateQuestionId == 2 && x.LanguageID == 1033).QuestionHeading);
        }

        [Fact]
        public void Templates_ASaveTheServerRefuses_IsReported()
        {
            api.PostStatus = HttpStatusCode.InternalServerError;
            var cut = Render<Templates>();
            cut.WaitForAssertion(() => Assert.Contains("Billeder", cut.Markup));

            cut.Find("button.custom-save-btn").Click();

            cut.WaitForAssertion(() => Assert.Contains("Questions could not be saved.", notify.Texts));
        }

        [Fact]
        public void Templates_WithNoTemplatesYet_Opens()
        {
            // An empty template list must still render, showing no options in the select.
            api.Answers["api/GetTemplates"] = new TemplatesModel[0];

            var cut = Render<Templates>();

            Assert.Empty(cut.FindAll("section select option"));
        }

        [Fact]
        public void Templates_NewQuestionGetsItsTextInEveryLanguage_AndIsSentAsNew()
        {
            var cut = Render<Templates>();
            cut.WaitForAssertion(() => Assert.Contains("Billeder", cut.Markup));

            // The first two form inputs take the heading and the text for the current language
            // tab; clicking the second tab switches them to the other language before the second
            // pair is entered.
            cut.FindAll(".card-header button").Single(x => x.TextContent == "Add").Click();
            cut.FindAll(".k-form-field input")[0].Change("Udflugter");
            cut.FindAll(".k-form-field input")[1].Change("Må du komme med på udflugter?");
            cut.FindAll(".k-tabstrip-items button")[1].Click();
            cut.FindAll(".k-form-field input")[0].Change("Trips");
            cut.FindAll(".k-form-field input")[1].Change("May you join trips?");
            cut.Find("form").Submit();

            Assert.Contains("Udflugter", cut.Find(".card-body").TextContent);
            Assert.Contains("The question has been added", notify.Texts);
            cut.Find("button.custom-save-btn").Click();
            var saved = api.Posted<QuestionListModel>("api/LinkQuestionWithTemplate");
            // A question that has not been saved yet is sent with a negative id, here -1, with
            // MasterQuestionId -1 and the selected template's id 1.
            var added = saved.Questions.Single(x => x.TemplateQuestionId < 0);
            Assert.Equal((1, -1, true), (added.TemplateId, added.MasterQuestionId, added.IsTrueFalse));
            // Ordering by LanguageID puts 1030 before 1033, so the headings come out in the order
            // they were entered.
            Assert.Equal(new[] { "Udflugter", "Trips" }, saved.QuestionsHeading.Where(x => x.TemplateQuestionId == added.TemplateQuestionId).OrderBy(x => x.LanguageID).Select(x => x.QuestionHeading));
            Assert.Equal("May you join trips?", saved.QuestionsText.Single(x => x.TemplateQuestionId == added.TemplateQuestionId && x.LanguageID == 1033).QuestionText);
        }

        [Fact]
        public void Templates_AddingAnExistingQuestionOfAnotherTemplate_OpensTheFormWithItsTexts()
        {
            // Template 2 holds question 5, which has only a 1030 heading and text.
            api.Answers["api/GetTemplateQuestions?id=2"] = new QuestionListModel
            {
                Questions = new List<QuestionsModel> { new QuestionsModel { TemplateQuestionId = 5, TemplateId = 2, IsTrueFalse = true } },
                QuestionsHeading = new List<QuestionsHeadingModel> { new QuestionsHeadingModel { TemplateQuestionId = 5, LanguageID = 1030, QuestionHeading = "Udflugter" } },
                QuestionsText = new List<QuestionsTextModel> { new QuestionsTextModel { TemplateQuestionId = 5, LanguageID = 1030, QuestionText = "Må du komme med på udflugter?" } }
            };
            var cut = Render<Templates>();
            cut.WaitForAssertion(() => Assert.Contains("Billeder", cut.Markup));

            cut.FindAll(".card-header button").Single(x => x.TextContent == "Add existing").Click();
            // Selecting template 2 in the window loads its questions into the second select, which
            // then lists the heading of question 5.
            cut.Find(".k-window select").Change("2");
            cut.WaitForAssertion(() => Assert.Equal("Udflugter", cut.FindAll(".k-window select")[1].TextContent));
            cut.Find(".k-window button.custom-save-btn").Click();

            // Confirming the choice opens the add form already filled with that question's heading
            // and text.
            Assert.Equal(new[] { "Udflugter", "Må du komme med på udflugter?" }, cut.FindAll(".k-form-field input").Take(2).Select(x => x.GetAttribute("value")));
        }

        [Fact]
        public void Templates_ANewQuestionSavedTwice_IsSentAsNewOnlyOnce()
        {
            var cut = Render<Templates>();
            cut.WaitForAssertion(() => Assert.Contains("Billeder", cut.Markup));
            cut.FindAll(".card-header button").Single(x => x.TextContent == "Add").Click();
            cut.FindAll(".k-form-field input")[0].Change("Udflugter");
            cut.FindAll(".k-form-field input")[1].Change("Må du komme med?");
            cut.Find("form").Submit();
            var stored = Questions();   // the server's list after the first save: the new question has its own id
            stored.Questions.Add(new QuestionsModel { TemplateQuestionId = 3, TemplateId = 1, IsTrueFalse = true });
            stored.QuestionsHeading.Add(new QuestionsHeadingModel { TemplateQuestionId = 3, LanguageID = 1030, QuestionHeading = "Udflugter" });
            stored.QuestionsText.Add(new QuestionsTextModel { TemplateQuestionId = 3, LanguageID = 1030, QuestionText = "Må du komme med?" });
            // After the save the page reloads template 1, so this answer must be in place before
            // the click.
            api.Answers["api/GetTemplateQuestions?id=1"] = stored;
            cut.Find("button.custom-save-btn").Click();

            // Three cards show that the reload after the first save has finished.
            cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll(".card-body .card").Count));
            // The last card is question 3; its button opens the edit form.
            cut.FindAll(".card-body .card button").Last().Click();
            cut.FindAll(".k-form-field input")[0].Change("Ture");
            cut.Find("form").Submit();
            cut.Find("button.custom-save-btn").Click();

            var saves = api.Sent.Where(x => x.Request.Method == HttpMethod.Post).Select(x => JsonSerializer.Deserialize<QuestionListModel>(x.Body, Web)).ToList();
            // The first save holds exactly one negative id, the new question.
            Assert.Equal(new[] { -1 }, saves[0].Questions.Select(x => x.TemplateQuestionId).Where(x => x < 0));
            // The second save sends the question under its stored id 3, so it is not created a
            // second time.
            Assert.Equal(new[] { 1, 2, 3 }, saves[1].Questions.Select(x => x.TemplateQuestionId));
            Assert.Equal("Ture", saves[1].QuestionsHeading.Single(x => x.TemplateQuestionId == 3).QuestionHeading);
        }

        [Fact]
        public void Templates_QuestionWithoutHeadline_IsNotCreated()
        {
            var cut = Render<Templates>();
            cut.WaitForAssertion(() => Assert.Contains("Billeder", cut.Markup));

            cut.FindAll(".card-header button").Single(x => x.TextContent == "Add").Click();
            cut.FindAll(".k-form-field input")[1].Change("Må du komme med på udflugter?");
            cut.Find("form").Submit();

            // Without a headline the form shows the required-field message, no third card is added
            // and no notification appears.
            Assert.Equal("This field is required", cut.Find(".validation-message").TextContent);
            Assert.Equal(2, cut.FindAll(".card-body .card").Count);
            Assert.Empty(notify.Texts);
        }

        [Fact]
        public void Templates_DeletingAQuestion_AsksFirst_AndSendsItAsDeleted()
        {
            // The delete confirmation comes from the DialogFactory that TelerikRootComponent
            // cascades, so the page is rendered inside it.
            var root = Render<TelerikRootComponent>(p => p.AddChildContent<Templates>());
            root.WaitForAssertion(() => Assert.Contains("Billeder", root.Markup));

            // The first delete link belongs to question 1.
            root.FindAll(".consent-custom-btn a")[0].Click();
            Assert.Contains("Do you want to delete the question 'Billeder'?", root.Find(".k-confirm").TextContent);
            root.FindAll(".k-confirm button").Single(x => x.TextContent == "OK").Click();

            root.WaitForAssertion(() => Assert.DoesNotContain("Billeder", root.Markup));
            root.Find("button.custom-save-btn").Click();
            // The deleted question stays in the posted list with IsDeleted set, and it is not
            // removed from it.
            root.WaitForAssertion(() => Assert.Equal(new[] { true, false }, api.Posted<QuestionListModel>("api/LinkQuestionWithTemplate").Questions.Select(x => x.IsDeleted)));
        }

        [Fact]
        public void Templates_InDebugMode_ShowsTheShippedSampleData()
        {
            // In debug mode the page reads the sample-data files and sends no request to any API
            // path.
            config["debug"] = "true";

            var cut = Render<Templates>();

            cut.WaitForAssertion(() => Assert.Contains("Billeder", cut.Markup));
            Assert.Contains("Trips", cut.Markup);
            Assert.DoesNotContain(api.Sent, x => x.Request.RequestUri.AbsolutePath.Contains("/api/"));
        }

        [Theory]
        [InlineData(AccessLevel.Student)]
        [InlineData(AccessLevel.Teacher)]
        [InlineData(AccessLevel.ViewAll)]
        public void OptionsChange_SendsOtherThanAdministratorsToTheStudentsPage(AccessLevel level)
        {
            config["UserAccessLevel"] = level.ToString();   // wwwroot/appsettings.json, read by Program's registration

            Render<OptionsChange>();

            // Student, Teacher and ViewAll users are sent to /Students before any request is made.
            Assert.EndsWith("/Students", Services.GetRequiredService<BunitNavigationManager>().Uri);
            Assert.Empty(api.Sent);
        }

        [Theory]
        [InlineData("Student", "/studentpage", "Ann Hansen")]
        [InlineData("Teacher", "/Students", "Consent-students")]
        public void TheAppsStart_SendsStudentsToTheirPage_AndTeachersToTheStudentsList(string level, string page, string shown)
        {
            config["UserAccessLevel"] = level;
            api.Answers["api/GetStudentQuestions"] = Questions();

            // The whole app is rendered, so the start page's redirect runs: a student lands on
            // /studentpage and sees their own name, a teacher lands on /Students.
            var cut = Render<ConsentModule.App>();

            cut.WaitForAssertion(() => Assert.Contains(shown, cut.Markup));
            Assert.EndsWith(page, Services.GetRequiredService<BunitNavigationManager>().Uri);
        }

        [Fact]
        public void OptionsChange_SavesTheEditedTextsOfTheSelectedLanguage()
        {
            // The language is set before rendering, so the 1033 settings row is the one that gets
            // edited.
            Services.GetRequiredService<LanguageManager>().SetLanguage(1033);
            var cut = Render<OptionsChange>();
            cut.WaitForAssertion(() => Assert.Equal("Consent", cut.Find("input[aria-label=EmailSubject]").GetAttribute("value")));

            cut.Find("input[aria-label=EmailSubject]").Change("Your consent");
            cut.Find("button.custom-save-btn").Click();

            cut.WaitForAssertion(() => Assert.Contains("The settings have been saved", notify.Texts));
            var saved = api.Posted<Settings>("api/SaveSettings");
            Assert.Equal(1033, saved.LCID);
            Assert.Equal("Your consent", saved.EmailSubject);
            // Fields that were not edited are posted as they were loaded.
            Assert.Equal("Please answer", saved.InfoText);
        }

        [Fact]
        public void Students_SearchShowsEachStudentsAnswers_AndDownloadsTheCsvFile()
        {
            // The key includes the search text and languageId 1030, the language used when none
            // has been set. Rows are grouped by StudentSliId, so three rows give two headers; the
            // row with id -1 stands for a student with no answers.
            api.Answers["api/GetStudentsList?studentName=han&languageId=1030"] = new[]
            {
                new StudentsListModel { StudentSliId = 7, UserName = "ann01", FullName = "Ann Hansen", TemplateQuestionId = 1, QuestionHeading = "Billeder", QuestionText = "Må vi bruge billeder af dig?", TrueFalseAnswer = true, StudentAnswerId = 11 },
                new StudentsListModel { StudentSliId = 7, UserName = "ann01", FullName = "Ann Hansen", TemplateQuestionId = 2, QuestionHeading = "Telefonliste", QuestionText = "Må vi dele dit nummer?", TrueFalseAnswer = false, StudentAnswerId = 12 },
                new StudentsListModel { StudentSliId = 8, UserName = "bo02", FullName = "Bo Hansen", TemplateQuestionId = -1, QuestionHeading = "", QuestionText = "", StudentAnswerId = -1 }
            };
            // The CSV file is answered as raw content rather than JSON.
            api.Answers["api/GetStudentsListFile?studentName=han&languageId=1030"] = new StringContent("ann01;Billeder;1");
            // Captures the download call so that its file name argument can be checked.
            var download = JSInterop.SetupVoid("downloadFileFromStream", _ => true);
            var cut = Render<Students>();
            // Waits until the request with query "?id=2" has been sent before the search starts.
            cut.WaitForAssertion(() => Assert.Contains(api.Sent, x => x.Request.RequestUri.Query == "?id=2"));

            cut.Find("input.form-control").Change("han");
            // The search runs when Enter is released in the search box.
            cut.Find("input.form-control").KeyUp(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Code = "Enter" });

            cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".card-header").Count));
            var ann = cut.FindAll(".card-header")[0].TextContent;
            Assert.Contains("Ann Hansen", ann);
            // A true answer shows ✅ and a false answer shows ❌ after the heading.
            Assert.Matches("Billeder\\s*:\\s*✅", ann);
            Assert.Matches("Telefonliste\\s*:\\s*❌", ann);
            Assert.Contains("No answers found", cut.FindAll(".card-header")[1].TextContent);

            cut.Find("#button1").Click();

            cut.WaitForAssertion(() => Assert.Equal("ConsentStudentsList.csv", download.Invocations.Single().Arguments[0]));
        }

        [Fact]
        public void StudentPage_SavesTheStudentsAnswers()
        {
            api.Answers["api/GetStudentQuestions"] = Questions();
            var cut = Render<StudentPage>();
            cut.WaitForAssertion(() => Assert.Contains("Ann Hansen", cut.Markup));
            Assert.Contains("Svar venligst", cut.Markup);

            // Radio ids end with the TemplateQuestionId: yes for question 1, no for question 2.
            cut.Find("#questionRadio_yes_1").Change(true);
            cut.Find("#questionRadio_no_2").Change(true);
            cut.Find("#button1").Click();

            cut.WaitForAssertion(() => Assert.Contains("Your answers have been saved.", notify.Texts));
            var saved = api.Posted<QuestionListModel>("api/SaveStudentQuestions");
            Assert.Equal(new bool?[] { true, false }, saved.Questions.Select(x => x.TrueFalseAnswer));
        }

        [Fact]
        public void StudentPage_ASaveTheServerRefuses_IsReported()
        {
            api.Answers["api/GetStudentQuestions"] = Questions(pictures: true);
            api.PostStatus = HttpStatusCode.InternalServerError;
            var cut = Render<StudentPage>();
            cut.WaitForAssertion(() => Assert.Contains("Ann Hansen", cut.Markup));

            cut.Find("#button1").Click();

            // The error text must include the status code 500.
            cut.WaitForAssertion(() => Assert.Contains(notify.Texts, x => x.Contains("500")));
            Assert.DoesNotContain("Your answers have been saved.", notify.Texts);
        }

        [Fact]
        public void StudentPage_DoesNotSaveWhileAMandatoryQuestionIsUnanswered()
        {
            // The mandatory question 1 is left unanswered while question 2 is answered, so the
            // save is blocked before any POST.
            api.Answers["api/GetStudentQuestions"] = Questions(phone: true);
            var cut = Render<StudentPage>();
            cut.WaitForAssertion(() => Assert.Contains("Ann Hansen", cut.Markup));

            cut.Find("#button1").Click();

            Assert.Equal(new[] { "Please answer all mandatory questions." }, notify.Texts);
            Assert.DoesNotContain(api.Sent, x => x.Request.Method == HttpMethod.Post);
        }

        [Fact]
        public void StudentPage_WithdrawingAConsent_IsSavedOnlyAfterTheAlert()
        {
            // Both answers are stored as true; changing question 2 to no counts as withdrawing a
            // consent.
            api.Answers["api/GetStudentQuestions"] = Questions(pictures: true, phone: true);
            var cut = Render<StudentPage>();
            cut.WaitForAssertion(() => Assert.Contains("Ann Hansen", cut.Markup));

            cut.Find("#questionRadio_no_2").Change(true);
            cut.Find("#button1").Click();

            var alert = cut.Find(".bd-example-modal-lg1");
            Assert.Contains("display: block", alert.GetAttribute("style"));
            // The alert shows the 1030 AlertForNoConsent text, and nothing is posted until it is
            // confirmed.
            Assert.Contains("Du trækker samtykket tilbage", alert.TextContent);
            Assert.DoesNotContain(api.Sent, x => x.Request.Method == HttpMethod.Post);

            cut.Find(".bd-example-modal-lg1 .modal-footer button").Click();

            // The confirm button posts the answers, and the alert is hidden afterwards.
            cut.WaitForAssertion(() => Assert.Equal(new bool?[] { true, false }, api.Posted<QuestionListModel>("api/SaveStudentQuestions").Questions.Select(x => x.TrueFalseAnswer)));
            Assert.Contains("display: none", cut.Find(".bd-example-modal-lg1").GetAttribute("style"));
        }
    }
}
