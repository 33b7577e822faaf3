/*
 * Serves as the base for every web test: a bUnit context whose service container mirrors the app's
 * registrations, with HTTP routed to an in-process handler. The handler records each request's
 * path and query in Requests and each body in Bodies. It then serializes the matching Answers
 * entry as JSON. Tests change Answers or SignedIn, call StartAsync to run the app's settings load,
 * and then render components. The constructor preloads user info and report interval answers so
 * StartAsync succeeds without extra setup.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Text.Json;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using Blazored.LocalStorage;
using Bunit;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Telerik.Blazor;

namespace ELDANOR.Tests.Web
{
    // Registers the services as AttendanceStatistics.Web's Program.Main does, over an HttpClient whose
    // handler answers `absenceservice/<area>/<method>` from the test's own data (Answers; null when absent,
    // 401 for every call when SignedIn is false).
    public abstract class WebTestBase : BunitContext
    {
        /// <summary>
        /// Keyed by path without the /absenceservice/ prefix or query, e.g. student/GetStudentInfo.
        /// Values are serialized on each request, so an entry changed partway through a test
        /// affects the next call.
        /// </summary>
        protected readonly System.Collections.Concurrent.ConcurrentDictionary<string, object> Answers = new();
        /// <summary>
        /// Holds path plus query in arrival order, e.g.
        /// student/GetStudentCourseFuture?searchObject=sara1.
        /// </summary>
        protected readonly System.Collections.Concurrent.ConcurrentQueue<string> Requests = new(); // these three are safe to use while pages still load
        protected readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> Bodies = new(); // last POST body per path
        /// <summary>
        /// Read on each request, so clearing it partway through a test makes only later calls fail
        /// with 401.
        /// </summary>
        protected bool SignedIn = true;

        protected WebTestBase()
        {
            // Loose mode lets JavaScript calls that have no setup, such as print or localStorage,
            // return default results while still being recorded in Invocations.
            JSInterop.Mode = JSRuntimeMode.Loose;
            // Anonymous objects are serialized with these property names. StartTests expects
            // values from here, such as the UserName tea1 and the Present label.
            Answers["common/GetUserInfo"] = new
            {
                webSiteSettings = new { AbsenceLicense = true, SMSLicense = true },
                languageSettings = new { PresentLabel = "Present", LateLabel = "Late", LegalLabel = "Legal", IllegalLabel = "Illegal" },
                absSettings = new { AbsenceColorPresent = "#0a0", AbsenceColorLate = "#fa0", AbsenceColorLegal = "#00f", AbsenceColorIllegal = "#f00", ShowGrades = true },
                userVariables = new { UserName = "tea1", FirstName = "Tina", LastName = "Teacher", SLI_ID = 5 },
                accessLevel = 8,
                userImage = (string)null
            };
            Answers["common/GetReportIntervals"] = new[] { new { Type = 0, FromDate = new DateTime(2026, 1, 1), ToDate = new DateTime(2026, 12, 31) } };

            // The host is never used by the handler, which strips only /absenceservice/ from the
            // path.
            var http = new HttpClient(new Handler(this)) { BaseAddress = new Uri("http://localhost/") };
            http.DefaultRequestHeaders.Add("Eldanor-Absence", "1");
            Services.AddSingleton(http);
            // An empty api_base_url and a fixed token; StartTests reads this token back from
            // UserAccessManager.
            Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
                { ["api_base_url"] = "", ["token"] = "eldanor-local-token" }).Build());
            Services.AddBlazoredLocalStorage();
            Services.AddTelerikBlazor();
            Services.AddLocalization(options => { options.ResourcesPath = ""; });
            Services.AddScoped<Settings>();
            Services.AddScoped<HtmlRenderer>();
            // Registered by name from the app assembly. If the type is renamed or moved, GetType
            // returns null and this registration throws.
            Services.AddScoped(typeof(AttendanceStatistics.Web.App).Assembly.GetType("AttendanceStatistics.Web.Helpers.BlazorRenderer"));
            Services.AddScoped<StateManager>();
            Services.AddScoped<UserAccessManager>();
            Services.AddSingleton<NotificationManager>();
            Services.AddScoped<SessionManager>();
            Services.AddScoped<AbsenceApiService>();
            Services.AddScoped<CultureManager>();
            Services.AddScoped<TranslationService>();
        }

        /// <summary>
        /// Runs the app's settings load through the fake HTTP layer, so changes to Answers or
        /// SignedIn meant for start-up must come before it.
        /// </summary>
        protected Task StartAsync() => Services.GetRequiredService<Settings>().SetSettings();

        /// <summary>The first button whose text is <paramref name="text"/>.</summary>
        protected static AngleSharp.Dom.IElement Button(IRenderedComponent<Microsoft.AspNetCore.Components.IComponent> cut, string text) =>
            System.Linq.Enumerable.First(cut.FindAll("button"), b => b.TextContent.Trim() == text);

        /// <summary>
        /// The primary constructor keeps the test instance, so each request reads that test's
        /// current dictionaries and SignedIn flag.
        /// </summary>
        private sealed class Handler(WebTestBase test) : HttpMessageHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // A request to /absenceservice/common/GetUserInfo?x=1 yields the key
                // common/GetUserInfo; the query is left off the key but kept in Requests.
                var path = request.RequestUri!.AbsolutePath.Replace("/absenceservice/", "");
                var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
                // Only requests with content are stored, and a later request with a body to the
                // same path overwrites the earlier one.
                if (body != null) test.Bodies[path] = body;
                test.Requests.Enqueue(path + request.RequestUri.Query);
                // A missing entry leaves answer null, which serializes to the JSON text null.
                test.Answers.TryGetValue(path, out var answer);
                // With SignedIn false every path gets 401, yet the response still carries the
                // serialized answer.
                return new HttpResponseMessage(test.SignedIn ? HttpStatusCode.OK : HttpStatusCode.Unauthorized)
                {
                    Content = new StringContent(JsonSerializer.Serialize(answer), Encoding.UTF8, "application/json")
                };
            }
        }
    }
}
