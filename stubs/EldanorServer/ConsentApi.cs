// Stand-in of the ELDANOR web server (the real one cannot be had): the consent module's api/ calls (served under /consent/api/),
// on consent templates, questions, settings and answers from seed.json, keeping what the module saves.
using System.Text;
using System.Text.Json;
using ConsentModule.Models;
using ConsentSettings = ConsentModule.Models.Settings;

namespace EldanorServer;

public static class ConsentApi
{
    class Question { public int Id; public int Template; public bool Mandatory; public bool Deleted; public Dictionary<int, (string Heading, string Text)> Texts = new(); }
    class Answer { public int Id; public string Student; public int Question; public bool Value; }

    static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    public static void Map(WebApplication app, Store st, IConfiguration cfg)
    {
        var c = st.Seed.Consent;
        var templates = c.GetProperty("templates").Deserialize<List<TemplatesModel>>(Web);
        var settings = c.GetProperty("settings").Deserialize<List<ConsentSettings>>(Web);
        var languages = c.GetProperty("languages").Deserialize<List<int>>();
        var studentTemplates = c.GetProperty("studentTemplates").Deserialize<Dictionary<string, int>>();
        var questions = c.GetProperty("questions").EnumerateArray().Select(q => new Question
        {
            Id = q.GetProperty("id").GetInt32(), Template = q.GetProperty("template").GetInt32(), Mandatory = q.GetProperty("mandatory").GetBoolean(),
            Texts = q.GetProperty("texts").EnumerateObject().ToDictionary(t => int.Parse(t.Name), t => (t.Value[0].GetString(), t.Value[1].GetString()))
        }).ToList();
        int nextAnswer = 1;
        var answers = c.GetProperty("answers").EnumerateArray().Select(a => new Answer { Id = nextAnswer++, Student = a.GetProperty("student").GetString(), Question = a.GetProperty("question").GetInt32(), Value = a.GetProperty("answer").GetBoolean() }).ToList();

        QuestionListModel List(IEnumerable<Question> qs, string student) => new()
        {
            QuestionsOption = new List<QuestionsOptionModel>(),
            StudentName = student == null ? null : st.Student(student)?.Name,
            Questions = qs.Select(q => new QuestionsModel
            {
                TemplateQuestionId = q.Id, TemplateId = q.Template, IsTrueFalse = true, IsSingleAnswer = true, IsMandatory = q.Mandatory, MasterQuestionId = -1,
                TrueFalseAnswer = student == null ? null : answers.FirstOrDefault(a => a.Student == student && a.Question == q.Id)?.Value
            }).ToList(),
            QuestionsHeading = qs.SelectMany(q => q.Texts.Select(t => new QuestionsHeadingModel { QuestionHeadingId = q.Id * 10000 + t.Key, TemplateQuestionId = q.Id, LanguageID = t.Key, QuestionHeading = t.Value.Heading })).ToList(),
            QuestionsText = qs.SelectMany(q => q.Texts.Select(t => new QuestionsTextModel { QuestionTextId = q.Id * 10000 + t.Key, TemplateQuestionId = q.Id, LanguageID = t.Key, QuestionText = t.Value.Text })).ToList()
        };
        IEnumerable<Question> Of(int template) => questions.Where(q => q.Template == template && !q.Deleted);
        IEnumerable<Question> OfStudent(SeedStudent s) => studentTemplates.TryGetValue(s.Education ?? "", out var t) ? Of(t) : Enumerable.Empty<Question>();

        List<StudentsListModel> Students(string name, int lcid) => st.Students.Where(s => !string.IsNullOrEmpty(name) && (s.Name.Contains(name, StringComparison.OrdinalIgnoreCase) || s.Login.Contains(name, StringComparison.OrdinalIgnoreCase)))
            .SelectMany(s =>
            {
                var row = (Question q) =>
                {
                    var a = q == null ? null : answers.FirstOrDefault(x => x.Student == s.Login && x.Question == q.Id);
                    var text = q != null && q.Texts.TryGetValue(lcid, out var t) ? t : ("", "");
                    return new StudentsListModel { UserName = s.Login, StudentSliId = s.Sli, FullName = s.Name, PictureUrl = "", TemplateQuestionId = q?.Id ?? -1, QuestionHeading = text.Item1, QuestionText = text.Item2, TrueFalseAnswer = a?.Value ?? false, StudentAnswerId = a?.Id ?? -1 };
                };
                var qs = OfStudent(s).ToList();
                return qs.Count == 0 ? new[] { row(null) } : qs.Select(row).ToArray();
            }).ToList();

        var g = app.MapGroup("/consent/api");
        g.MapGet("/GetTemplates", () => { lock (st.Lock) return Results.Json(templates, Web); });
        g.MapGet("/GetTemplateQuestions", (int id) => { lock (st.Lock) return Results.Json(List(Of(id).ToList(), null), Web); });
        g.MapGet("/GetStudentsList", (string studentName, int languageId) => { lock (st.Lock) return Results.Json(Students(studentName, languageId), Web); });
        g.MapGet("/GetStudentsListFile", (string studentName, int languageId) =>
        {
            var sb = new StringBuilder("UserName;FullName;QuestionHeading;QuestionText;Answer\r\n");
            lock (st.Lock)
                foreach (var r in Students(studentName, languageId))
                    sb.Append($"{r.UserName};{r.FullName};{r.QuestionHeading};{r.QuestionText};{(r.StudentAnswerId == -1 ? "" : r.TrueFalseAnswer ? "yes" : "no")}\r\n");
            return Results.File(Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(sb.ToString())).ToArray(), "text/csv", "ConsentStudentsList.csv");
        });
        g.MapGet("/GetSettings", () => { lock (st.Lock) return Results.Json(settings, Web); });
        g.MapPost("/SaveSettings", (ConsentSettings s) =>
        {
            lock (st.Lock) { settings.RemoveAll(x => x.LCID == s.LCID); settings.Add(s); }
            return Results.Ok();
        });
        g.MapGet("/GetStudentQuestions", () =>
        {
            lock (st.Lock) { var s = st.Student(cfg["ConsentStudent"]); return s == null ? Results.NotFound() : Results.Json(List(OfStudent(s).ToList(), s.Login), Web); }
        });
        g.MapPost("/SaveStudentQuestions", (QuestionListModel m) =>
        {
            lock (st.Lock)
            {
                var s = st.Student(cfg["ConsentStudent"]);
                if (s == null) return Results.NotFound();
                foreach (var q in m.Questions.Where(q => q.TrueFalseAnswer != null && questions.Any(x => x.Id == q.TemplateQuestionId)))
                {
                    var a = answers.FirstOrDefault(x => x.Student == s.Login && x.Question == q.TemplateQuestionId);
                    if (a == null) answers.Add(a = new Answer { Id = nextAnswer++, Student = s.Login, Question = q.TemplateQuestionId });
                    a.Value = q.TrueFalseAnswer.Value;
                }
            }
            return Results.Ok();
        });
        g.MapPost("/LinkQuestionWithTemplate", (QuestionListModel m) =>
        {
            lock (st.Lock)
                foreach (var q in m.Questions)
                {
                    var known = questions.FirstOrDefault(x => x.Id == q.TemplateQuestionId);
                    if (q.IsDeleted) { if (known != null) known.Deleted = true; continue; }
                    if (known == null) questions.Add(known = new Question { Id = questions.Max(x => x.Id) + 1, Template = q.TemplateId });
                    known.Mandatory = q.IsMandatory;
                    foreach (var lcid in languages)
                    {
                        var h = m.QuestionsHeading.FirstOrDefault(x => x.TemplateQuestionId == q.TemplateQuestionId && x.LanguageID == lcid)?.QuestionHeading;
                        var t = m.QuestionsText.FirstOrDefault(x => x.TemplateQuestionId == q.TemplateQuestionId && x.LanguageID == lcid)?.QuestionText;
                        if (h != null || t != null) known.Texts[lcid] = (h ?? "", t ?? "");
                    }
                }
            return Results.Ok();
        });
    }
}
