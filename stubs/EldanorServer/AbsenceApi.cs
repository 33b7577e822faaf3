// Stand-in of the ELDANOR web server (the real one cannot be had): the absence service under absenceservice/,
// one handler per call that AttendanceStatistics.Web's AbsenceApiService makes, computed from the Store.
using System.Globalization;
using System.Text.Json;
using ELDANOR.Common.Absence;
using ELDANOR.Data.Models.Absence;
using ELDANOR.Data.Models.Absence.Students;
using ELDANOR.Data.Models.Absence.Tendency;
using ELDANOR.Data.Models.Localization;
using WebStudent = AttendanceStatistics.Web.Models.Student;
using SearchableItem = AttendanceStatistics.Web.Models.SearchableItem;
using ExportedFile = ELDANOR.Data.Models.Common.ExportedFile;

namespace EldanorServer;

public static class AbsenceApi
{
    // The app reads with JsonSerializer.Deserialize<T>(json) and no options: the names go out as the models declare them.
    static readonly JsonSerializerOptions Plain = new();
    static IResult J(object o) => Results.Json(o, Plain);

    static string Q(HttpRequest r, string k) => r.Query[k].ToString();
    static DateTime D(HttpRequest r, string k, DateTime def) => DateTime.TryParse(Q(r, k), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : def;
    static bool B(HttpRequest r, string k) => bool.TryParse(Q(r, k), out var b) && b;

    static async Task<Dictionary<string, JsonElement>> Body(HttpRequest r) =>
        new(await JsonSerializer.DeserializeAsync<Dictionary<string, JsonElement>>(r.Body) ?? new(), StringComparer.OrdinalIgnoreCase);
    static string S(Dictionary<string, JsonElement> b, string k) => b.TryGetValue(k, out var v) && v.ValueKind != JsonValueKind.Null ? (v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText()) : null;
    static int I(Dictionary<string, JsonElement> b, string k) => int.TryParse(S(b, k), out var i) ? i : 0;
    static bool Bo(Dictionary<string, JsonElement> b, string k) => bool.TryParse(S(b, k), out var x) && x;
    static DateTime? Dt(Dictionary<string, JsonElement> b, string k) => DateTime.TryParse(S(b, k), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

    public static void Map(WebApplication app, Store st, IConfiguration cfg)
    {
        string Me() => cfg["CurrentUser"];
        var g = app.MapGroup("/absenceservice");
        (DateTime from, DateTime to) Range(HttpRequest r) => (D(r, "startDate", st.FirstDay), D(r, "endDate", st.Today));
        IEnumerable<SeedStudent> All(bool activeOnly) => st.Students.Where(s => !activeOnly || s.Active);

        // ---------- common ----------
        g.MapPost("/common/ReportError", async (HttpRequest r) => { var b = await Body(r); lock (st.Lock) st.ErrorReports.Add(JsonSerializer.SerializeToElement(b)); Console.WriteLine($"Client error: {S(b, "clientError")}"); return Results.Ok(); });
        g.MapGet("/common/GetReportIntervals", () => J(Intervals(st)));
        g.MapGet("/common/GetUserInfo", (HttpRequest r) => J(UserInfo(st, Me(), Q(r, "CultureInfoName"))));
        g.MapGet("/common/TranslationsAttendance", () => J(st.Seed.Translations.Deserialize<List<Translation>>()));
        g.MapGet("/common/GetTodaysSick", () => { lock (st.Lock) return J(st.Rows(All(false), null, st.Today, st.Today).Where(x => x.Legal > 0 && x.Reason == "Syg").Select(x => x.S).Distinct().Count()); });
        g.MapGet("/common/GetSMSTemplates", () => J(st.Seed.SmsTemplates.Deserialize<List<SMSTemplate>>()));
        g.MapGet("/common/GetHeatMap", (HttpRequest r) =>
        {
            var (from, to) = Range(r);
            lock (st.Lock)
            {
                var (students, acts) = Target(st, Q(r, "searchObject"), (ELDANOR.Common.ObjectTypes)int.Parse(Q(r, "ObjectType") is { Length: > 0 } t ? t : "1"), B(r, "activeOnly"));
                return J(st.Rows(students, acts, from, to).GroupBy(x => (x.L.Date.DayOfWeek, x.L.Start.ToString("HH:mm")))
                    .OrderBy(x => x.Key.DayOfWeek).ThenBy(x => x.Key.Item2)
                    .Select(x => new HeatMapRow { Day = (int)x.Key.DayOfWeek, StartTime = x.Key.Item2, Lessons = x.Count(), Minutes = x.Sum(y => y.Total), AbsenceLessons = x.Count(y => y.Absence > 0), AbsenceMinutes = x.Sum(y => y.Absence) }).ToList());
            }
        });
        g.MapGet("/common/GetMonitoredStudents", (HttpRequest r) =>
        {
            var (from, to) = Range(r);
            lock (st.Lock)
                return J(st.Watched.Values.Where(w => w.By == Me() && (w.EndDate == null || w.EndDate >= st.Today)).Select(w => st.Student(w.Sli)).Where(s => !B(r, "activeOnly") || s.Active)
                    .Select(s => Data(st, s, st.Rows(new[] { s }, null, from, to), st.Watched[s.Sli].Reason)).ToList());
        });
        g.MapGet("/common/IsStudentMonitored", (HttpRequest r) => { lock (st.Lock) return J(int.TryParse(Q(r, "SLI_ID"), out var id) && st.Watched.ContainsKey(id)); });
        g.MapGet("/common/GetSearchables", () =>
        {
            lock (st.Lock)
                return J(st.Students.Select(s => new SearchableItem { Type = "s", Login = s.Login, SLI_ID = s.Sli, Displayname = $"{s.Name} ({s.StudieNr})", Description = s.Education, ShortDescription = s.Login, IsActive = s.Active, SSN = s.Ssn })
                    .Concat(st.Activities.Select(a => new SearchableItem { Type = "a", Login = a.Code, Displayname = a.Description, Description = a.Description, ShortDescription = a.Short, IsActive = true }))
                    .Concat(st.Seed.Courses.Select(c => new SearchableItem { Type = "c", Login = c.Code, Displayname = c.Description, Description = c.Description, ShortDescription = c.Short, IsActive = true })).ToList());
        });

        // ---------- student ----------
        g.MapGet("/student/GetStudentInfo", (HttpRequest r) => { lock (st.Lock) { var s = st.Student(Q(r, "student")); return s == null ? Results.NotFound() : J(Info(st, s)); } });
        g.MapGet("/student/GetStudentTendency", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) return J(Tendency(st, One(st, r), null, f, t)); });
        g.MapGet("/student/GetStudentBarChart", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) return J(BarChart(st.Rows(One(st, r), null, f, t))); });
        g.MapGet("/student/GetStudentAbsencePrDay", (HttpRequest r) =>
        {
            var (f, t) = Range(r);
            lock (st.Lock)
                return J(st.Rows(One(st, r), null, f, t).GroupBy(x => x.L.Date).OrderBy(x => x.Key)
                    .Select(x => new StudentAbsencePrDay { date = x.Key, AbsencePercent = (decimal)Store.Percent(x.Sum(y => y.Absence), x.Sum(y => y.Total)) }).ToList());
        });
        g.MapGet("/student/GetStudentAbsence", (HttpRequest r) =>
        {
            var (f, t) = Range(r);
            lock (st.Lock) { var s = st.Student(Q(r, "searchObject")); return s == null ? Results.NotFound() : J(Data(st, s, st.Rows(new[] { s }, null, f, t))); }
        });
        g.MapGet("/student/GetStudentNotesForStudents", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) return J(Notes(st, st.Student(Q(r, "searchObject"))?.Sli, f, t, Me()).Where(n => n.isVisibleForStudent).ToList()); });
        g.MapGet("/student/GetStudentNotes", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) return J(Notes(st, st.Student(Q(r, "searchObject"))?.Sli, f, t, Me())); });
        g.MapGet("/student/GetStudentNotesForTooltip", (HttpRequest r) => { lock (st.Lock) return J(Notes(st, int.TryParse(Q(r, "SLI_ID"), out var id) ? id : -1, D(r, "FromDate", st.FirstDay), D(r, "ToDate", st.Today), Me())); });
        g.MapGet("/student/GetStudentAbsencePrActivity", (HttpRequest r) =>
        {
            var (f, t) = Range(r);
            lock (st.Lock)
                return J(st.Rows(One(st, r), null, f, t).GroupBy(x => x.L.Act).Select(x => new StudentAbsencePrActivity
                {
                    SLI_ID = x.First().S.Sli, activity = x.Key.Code, activityType = x.Key.Type, name = x.Key.Description,
                    total = x.Sum(y => y.Total), late = x.Sum(y => y.Late), legal = x.Sum(y => y.Legal), illegal = x.Sum(y => y.Illegal), present = x.Sum(y => y.Present)
                }).ToList());
        });
        g.MapGet("/student/GetStudentAbsencePrCourse", (HttpRequest r) =>
        {
            var (f, t) = Range(r);
            lock (st.Lock)
                return J(st.Rows(One(st, r), null, f, t).Where(x => x.L.Act.Course != null).GroupBy(x => st.Course(x.L.Act.Course)).Select(x => new StudentAbsencePrCourse
                {
                    course = x.Key.Code, courseLevel = x.Key.Level, courseDescription = x.Key.Description, courseShortDescription = x.Key.Short,
                    total = x.Sum(y => y.Total), late = x.Sum(y => y.Late), legal = x.Sum(y => y.Legal), illegal = x.Sum(y => y.Illegal), present = x.Sum(y => y.Present)
                }).ToList());
        });
        g.MapGet("/student/GetStudentSms", (HttpRequest r) =>
        {
            var (f, t) = Range(r);
            lock (st.Lock) { var s = st.Student(Q(r, "searchObject")); return J(st.SmsLog.Where(m => m.Sli == s?.Sli && m.Date.Date >= f && m.Date.Date <= t).OrderByDescending(m => m.Date).Select(m => new SmsMessage { Message = m.Message, Received = m.Date }).ToList()); }
        });
        g.MapGet("/student/GetStudentRegisteredAbsenceNew", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) return J(Events(st, st.Rows(One(st, r), null, f, t))); });
        g.MapGet("/student/GetStudentGrades", (HttpRequest r) =>
        {
            var (f, t) = Range(r);
            lock (st.Lock)
            {
                var s = st.Student(Q(r, "searchObject"));
                return J(st.Seed.Grades.Select((x, i) => (x, i)).Where(x => x.x.Student == s?.Login).Select(x => (x.x, x.i, due: st.Today.AddDays(-x.x.DaysAgo))).Where(x => x.due >= f && x.due <= t)
                    .Select(x => new Grades { Id = x.i + 1, DueDate = x.due, FormattedDueDate = x.due.ToString("dd-MM-yyyy"), EvaluationFormDescription = x.x.Form, EducationDescription = s.Education, CourseDescription = st.Course(x.x.Course)?.Description, CourseLevel = st.Course(x.x.Course)?.Level, GradeValue = x.x.Grade, GradeType = x.x.Type, GradeTypeDescription = x.x.TypeDescription }).ToList());
            }
        });
        g.MapGet("/student/GetStudentContinuousDays", (HttpRequest r) =>
        {
            var (f, t) = Range(r);
            lock (st.Lock) { var s = st.Student(Q(r, "student")); return J(s == null ? new List<ContinuousDay>() : Days(st.Rows(new[] { s }, null, f, t))); }
        });
        g.MapGet("/student/GetAbsenceFollowUp", (HttpRequest r) =>
        {
            var (f, t) = Range(r);
            var search = string.IsNullOrWhiteSpace(Q(r, "searchObject")) ? new ActivityTypeSearch() : JsonSerializer.Deserialize<ActivityTypeSearch>(Q(r, "searchObject"));
            var wanted = (search.ActivityTypes ?? new()).Select(x => x.value ?? x.label).Where(x => !string.IsNullOrEmpty(x)).ToList();
            lock (st.Lock)
            {
                var acts = st.Activities.Where(a => (string.IsNullOrEmpty(search.Activity) || a.Code.Equals(search.Activity, StringComparison.OrdinalIgnoreCase))
                    && (wanted.Count == 0 || wanted.Contains(a.Type) || wanted.Contains(a.Code))).ToList();
                return J(st.StudentsOf(acts, false).Select(s =>
                {
                    var rows = st.Rows(new[] { s }, acts, f, t);
                    var last = st.SmsLog.Where(m => m.Sli == s.Sli).OrderBy(m => m.Date).LastOrDefault();
                    return new FollowupData
                    {
                        SLI_ID = s.Sli, GivenName = s.Given, SurName = s.Sur, StudieNR = s.Login, CPR = s.Ssn, BeAwareNote = s.BeAware ?? "",
                        AbsencePercent = (float)Store.Percent(rows.Sum(x => x.Absence), rows.Sum(x => x.Total)), ContinoiusAbsenceDays = Store.LongestAbsentRun(st.Rows(new[] { s }, null, f, t)),
                        Trend = (decimal)Store.TrendChange(rows), hasNotes = st.Notes.Any(n => n.Sli == s.Sli), LastMsgSent = last?.Date, LastMsgSentBy = last?.From, InternshipCategoryCode = ""
                    };
                }).ToList());
            }
        });
        g.MapGet("/student/GetActivitiesAndActivityTypesNew", () => { lock (st.Lock) return J(st.Activities.Select(a => a.Type).Distinct().Concat(st.Activities.Select(a => a.Code)).ToList()); });
        g.MapGet("/student/GetContactTeacherAbsenceReport", (HttpRequest r) =>
        {
            var (f, t) = Range(r);
            lock (st.Lock) return J(st.StudentsOf(st.ActivitiesOfTeacher(Q(r, "searchObject")), false).Select(s => Data(st, s, st.Rows(new[] { s }, null, f, t))).ToList());
        });
        g.MapGet("/student/GetCourseDetailsReport", (HttpRequest r) =>
        {
            var (f, t) = Range(r);
            lock (st.Lock)
            {
                var acts = Acts(st, Q(r, "searchObject"));
                return J(st.StudentsOf(acts, B(r, "activeOnly")).Select(s =>
                {
                    var d = Data(st, s, st.Rows(new[] { s }, acts, f, t));
                    var x = JsonSerializer.Deserialize<AbsenceDataExtended>(JsonSerializer.Serialize(d));
                    x.Birthday = s.Birthday; x.Age = Age(s, st.Today);
                    return x;
                }).ToList());
            }
        });
        g.MapGet("/student/GetStudentCourseFuture", (HttpRequest r) =>
        {
            var (f, t) = Range(r);
            lock (st.Lock)
            {
                var s = st.Student(Q(r, "searchObject"));
                if (s == null) return J(new List<CourseInfo>());
                var rows = st.Rows(new[] { s }, null, f, t);
                var future = st.FutureLessons(new[] { s }, null);
                return J(st.ActivitiesOf(s).Where(a => a.Course != null).GroupBy(a => st.Course(a.Course)).Select(c =>
                {
                    var cr = rows.Where(x => c.Contains(x.L.Act)).ToList();
                    return new CourseInfo
                    {
                        course = c.Key.Code, courselevel = c.Key.Level, description = c.Key.Description, late = cr.Sum(x => x.Late), legal = cr.Sum(x => x.Legal), illegal = cr.Sum(x => x.Illegal),
                        present = cr.Sum(x => x.Present), totalMinutes = cr.Sum(x => x.Total) + future.Where(x => c.Contains(x.L.Act)).Sum(x => x.L.Minutes)
                    };
                }).ToList());
            }
        });
        g.MapPost("/student/SendMessageToStudent", async (HttpRequest r) =>
        {
            var b = await Body(r);
            lock (st.Lock) { var s = st.Student(S(b, "student")); if (s == null) return Results.NotFound(); st.SmsLog.Add(new Sms { Sli = s.Sli, Date = st.Now, Message = S(b, "message"), From = Me() }); }
            return Results.Ok();
        });
        g.MapPost("/student/SendMessageToStudents", async (HttpRequest r) =>
        {
            var b = await Body(r);
            var ids = b.TryGetValue("SLI_IDs", out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().Select(x => x.GetInt32()).ToList() : new List<int>();
            lock (st.Lock) foreach (var id in ids.Where(id => st.Student(id) != null)) st.SmsLog.Add(new Sms { Sli = id, Date = st.Now, Message = S(b, "message"), From = Me() });
            return Results.Ok();
        });
        g.MapPost("/student/WatchStudent", async (HttpRequest r) =>
        {
            var b = await Body(r);
            lock (st.Lock) st.Watched[I(b, "SLI_ID")] = new Watch { Sli = I(b, "SLI_ID"), Reason = S(b, "reason"), EndDate = Dt(b, "endDate"), By = Me(), Options = JsonSerializer.SerializeToElement(b) };
            return Results.Ok();
        });
        g.MapPost("/student/RemovedMonitored", async (HttpRequest r) => { var b = await Body(r); lock (st.Lock) st.Watched.Remove(I(b, "SLI_ID")); return Results.Ok(); });
        g.MapPost("/student/MarkFollowUp", async (HttpRequest r) =>
        {
            var m = await JsonSerializer.DeserializeAsync<MarkFollowUp>(r.Body, new JsonSerializerOptions(JsonSerializerDefaults.Web));
            lock (st.Lock)
            {
                st.FollowUps.Add(m);
                foreach (var id in m.SLI_IDs ?? new()) st.SmsLog.Add(new Sms { Sli = id, Date = st.Now, Message = m.Message, From = Me() });
            }
            return Results.Ok();
        });
        g.MapPost("/student/CreateBeAwareNote", async (HttpRequest r) => { var b = await Body(r); lock (st.Lock) { var s = st.Student(I(b, "sliId")); if (s == null) return Results.NotFound(); s.BeAware = S(b, "noteText") ?? ""; } return Results.Ok(); });
        g.MapPost("/student/SaveExtendedMunicipalityAccess", async (HttpRequest r) =>
        {
            var b = await Body(r);
            lock (st.Lock) { var s = st.Student(I(b, "SLI_ID")); if (s == null) return Results.NotFound(); s.SearchableCV = Dt(b, "municipalityCvSearchDayLimit"); s.IndependentUseOfJobLog = Dt(b, "studentMunicipalityAPIPermission"); }
            return Results.Ok();
        });
        g.MapPost("/student/GiveStudentReason", async (HttpRequest r) =>
        {
            var q = await JsonSerializer.DeserializeAsync<StudentReasonRequest>(r.Body);
            lock (st.Lock)
            {
                var s = st.Student((int)q.SLI_ID) ?? st.Student(q.student);
                var lesson = st.Lessons.FirstOrDefault(l => l.Id == q.eventId);
                if (s == null || lesson == null) return Results.NotFound();
                foreach (var l in q.giveAllDay ? st.Lessons.Where(l => l.Date == lesson.Date) : new[] { lesson })
                    if (st.Regs.TryGetValue((s.Login, l.Id), out var reg) && reg.Status != AbsenceCodes.Attended) reg.StudentReason = q.reason;
            }
            return Results.Ok();
        });
        g.MapPost("/student/CreateAbsenceNote", async (HttpRequest r) =>
        {
            var b = await Body(r);
            lock (st.Lock)
            {
                var n = new Note { Id = st.NextNoteId++, Sli = I(b, "SLI_ID"), Owner = Me(), Date = st.Now, Type = I(b, "type"), Text = S(b, "noteText"), Visible = Bo(b, "isVisibleForStudent") };
                st.Notes.Add(n);
                return J(n.Id);
            }
        });
        g.MapPost("/student/UpdateAbsenceNote", async (HttpRequest r) =>
        {
            var b = await Body(r);
            lock (st.Lock)
            {
                var n = st.Notes.FirstOrDefault(x => x.Id == I(b, "Note_ID"));
                if (n == null) return Results.NotFound();
                n.Text = S(b, "noteText"); n.Type = I(b, "type"); n.Visible = Bo(b, "isVisibleForStudent"); n.UserGroup = S(b, "userGroup") ?? "";
            }
            return Results.Ok();
        });
        g.MapPost("/student/DeleteAbsenceNote", async (HttpRequest r) => { var b = await Body(r); lock (st.Lock) st.Notes.RemoveAll(x => x.Id == I(b, "Note_ID") && x.Sli == I(b, "SLI_ID")); return Results.Ok(); });

        // ---------- activity ----------
        g.MapGet("/activity/GetActivityStudents", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) return J(PerStudent(st, Acts(st, Q(r, "searchObject")), B(r, "activeOnly"), f, t, true)); });
        g.MapGet("/activity/GetMyActivities", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) return J(TeacherActivities(st, st.ActivitiesOfTeacher(Me()), f, t)); });
        g.MapGet("/activity/GetActivtyTendency", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) { var a = Acts(st, Q(r, "searchObject")); return J(Tendency(st, st.StudentsOf(a, B(r, "activeOnly")), a, f, t)); } });
        g.MapGet("/activity/GetActivityBarChart", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) { var a = Acts(st, Q(r, "searchObject")); return J(BarChart(st.Rows(st.StudentsOf(a, B(r, "activeOnly")), a, f, t))); } });
        g.MapGet("/activity/GetActivityCourses", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) return J(CourseTypes(st, Acts(st, Q(r, "searchObject")), f, t)); });
        g.MapGet("/activity/GetActivityRegisteredAbsence", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) { var a = Acts(st, Q(r, "searchObject")); return J(Events(st, st.Rows(st.StudentsOf(a, B(r, "activeOnly")), a, f, t))); } });
        g.MapGet("/activity/GetActivityContinuousDays", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) return J(Days(st.Rows(st.StudentsOf(Acts(st, Q(r, "searchObject")), B(r, "activeOnly")), null, f, t))); });
        g.MapGet("/activity/GetStudentDays", (HttpRequest r) =>
        {
            var (f, t) = Range(r);
            lock (st.Lock)
            {
                var a = Acts(st, Q(r, "searchObject"));
                return J(st.StudentsOf(a, B(r, "activeOnly")).Select(s => new StudentAbsenceDaysInfo
                {
                    Info = new StudentInfo { FullName = s.Name, GivenName = s.Given, SurName = s.Sur, SLI_ID = s.Sli, UserName = s.Login, SSN = s.Ssn, StudieNr = s.StudieNr, Adresse = $"{s.Address}, {s.Zip} {s.City}", BirthDay = s.Birthday.ToString("yyyy-MM-dd"), PhoneNumber = s.Mobile, PrivateMail = s.Email },
                    Days = st.Rows(new[] { s }, a, f, t).GroupBy(x => x.L.Date).OrderBy(x => x.Key).Select(x => new StudentAbsenceDayWithReasons
                    {
                        Date = x.Key, AvailableMinutes = x.Sum(y => y.Total), AbsenceMinutes = x.Sum(y => y.Absence),
                        Reasons = x.Where(y => y.Absence > 0).Select(y => ((AbsenceCodes)y.Status).ToString()).Distinct().ToArray(),
                        StudentReasons = x.Select(y => y.StudentReason).Where(y => y != "").ToArray(), AdminReasons = x.Select(y => y.Reason).Where(y => y != "").ToArray(), TeacherReasons = Array.Empty<string>()
                    }).ToArray()
                }).ToList());
            }
        });
        g.MapGet("/activity/GetActivityStudentsAll", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) return J(PerStudent(st, Acts(st, Q(r, "searchObject")), B(r, "activeOnly"), f, t, false)); });
        g.MapGet("/activity/GetActivityProtocol", (HttpRequest r) =>
        {
            var (f, t) = Range(r);
            lock (st.Lock)
            {
                var a = Acts(st, Q(r, "searchObject"));
                return J(st.Rows(st.StudentsOf(a, B(r, "activeOnly")), a, f, t).OrderBy(x => x.L.Start).ThenBy(x => x.S.Name).Select(x => new ProtocolRow
                {
                    cpr = x.S.Ssn, id = x.L.Id, lessonNumber = x.L.Number, startDate = x.L.Date, status = x.Status, studentname = x.S.Name, login = x.S.Login,
                    weekNumber = ISOWeek.GetWeekOfYear(x.L.Date), year = ISOWeek.GetYear(x.L.Date)
                }).ToList());
            }
        });

        // ---------- activitycourse ----------
        g.MapGet("/activitycourse/GetActivityCourse", (HttpRequest r) =>
        {
            var (f, t) = Range(r);
            lock (st.Lock) return J(PerStudent(st, Acts(st, Q(r, "Activity")).Where(a => a.Course != null && a.Course.Equals(Q(r, "Course"), StringComparison.OrdinalIgnoreCase)).ToList(), B(r, "activeOnly"), f, t, true));
        });

        // ---------- course ----------
        g.MapGet("/course/GetCourseTendency", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) { var a = st.ActivitiesOfCourse(Q(r, "searchObject")).ToList(); return J(Tendency(st, st.StudentsOf(a, B(r, "activeOnly")), a, f, t)); } });
        g.MapGet("/course/GetMyCourses", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) return J(CourseTypes(st, st.ActivitiesOfTeacher(Q(r, "searchObject")), f, t).GroupBy(c => c.Course).Select(c => c.MaxBy(x => x.LastDate)).ToList()); });
        g.MapGet("/course/GetCourseStudents", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) return J(PerStudent(st, st.ActivitiesOfCourse(Q(r, "searchObject")).ToList(), B(r, "activeOnly"), f, t, true)); });
        g.MapGet("/course/GetCourseActivites", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) return J(TeacherActivities(st, st.ActivitiesOfCourse(Q(r, "searchObject")), f, t)); });
        g.MapGet("/course/GetCourseActivitiesReport", (HttpRequest r) =>
        {
            var (f, t) = Range(r);
            lock (st.Lock)
            {
                var c = st.Course(Q(r, "searchObject"));
                return J(new CourseActivitiesModel
                {
                    course = c?.Description ?? Q(r, "searchObject"),
                    activities = st.ActivitiesOfCourse(Q(r, "searchObject")).Select(a => new ActivityModel
                    {
                        activity = a.Code,
                        courseActivityTable = st.StudentsOf(new[] { a }, B(r, "activeOnly")).Select(s =>
                        {
                            var rows = st.Rows(new[] { s }, new[] { a }, f, t);
                            return new CourseActivityTable { StudentName = s.Name, AbsenceMinutes = rows.Sum(x => x.Absence), AvailableMinutes = rows.Sum(x => x.Total), AbsencePercent = (int)Math.Round(Store.Percent(rows.Sum(x => x.Absence), rows.Sum(x => x.Total))) };
                        }).ToList()
                    }).ToList()
                });
            }
        });

        // ---------- school ----------
        g.MapGet("/school/GetGeoMap", (HttpRequest r) =>
        {
            var (f, t) = Range(r);
            lock (st.Lock)
                return J(All(B(r, "activeOnly")).Select(s => (s, rows: st.Rows(new[] { s }, null, f, t))).Select(x => new UserLocation
                {
                    sli_id = x.s.Sli, username = x.s.Login, fullName = x.s.Name, city = x.s.City, zip = x.s.Zip, latitude = x.s.Lat, longtitude = x.s.Lng,
                    absence = x.rows.Sum(y => y.Absence), minutes = x.rows.Sum(y => y.Total)
                }).ToList());
        });
        g.MapGet("/school/GetTodaysAbsence", (HttpRequest r) => { lock (st.Lock) return J(Tendency(st, All(B(r, "activeOnly")), null, st.Today, st.Today)); });
        g.MapGet("/school/GetAbsenceDaysSchool", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) return J(Tendency(st, All(B(r, "activeOnly")), null, f, t)); });
        g.MapGet("/school/GetSchoolMissingRegistrations", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) return J(Missing(st, st.Activities, f, t, false)); });
        g.MapGet("/school/GetSchoolApprovedNoReg", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) return J(Missing(st, st.Activities, f, t, true)); });
        g.MapGet("/school/GetHeadmasterCourseAbsence", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) return J(PerStudent(st, st.ActivitiesOfCourse(Q(r, "courseId")).ToList(), B(r, "activeOnly"), f, t, true)); });

        // ---------- teacher ----------
        g.MapGet("/teacher/GetTeacherMissingRegistrations", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) return J(Missing(st, st.ActivitiesOfTeacher(Me()), f, t, false)); });
        g.MapGet("/teacher/GetTeacherTendency", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) { var a = st.ActivitiesOfTeacher(Q(r, "searchObject")).ToList(); return J(Tendency(st, st.StudentsOf(a, B(r, "activeOnly")), a, f, t)); } });
        g.MapGet("/teacher/GetTeacherAbsence", (HttpRequest r) => { var (f, t) = Range(r); lock (st.Lock) return J(PerStudent(st, st.ActivitiesOfTeacher(Q(r, "searchObject")).ToList(), B(r, "activeOnly"), f, t, true)); });

        // ---------- ExportData ----------
        g.MapGet("/ExportData/GetInstitutes", () => J(st.Seed.School.GetProperty("institutes").Deserialize<List<Institute>>()));
        g.MapPost("/ExportData/ExportCSV", async (HttpRequest r) =>
        {
            var b = await Body(r);
            var (f, t) = (Dt(b, "fromDate") ?? st.FirstDay, Dt(b, "toDate") ?? st.Today);
            // The entity is an institute: its students are those of its education (seed). Categories: optional comma-separated
            // words matched against the registration's status (Attended, TooLate, ApprovedAbsence, IllegalAbsence).
            var entity = S(b, "entityName");
            var cats = (S(b, "categories") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            lock (st.Lock)
            {
                var inst = st.Seed.School.GetProperty("institutes").EnumerateArray().FirstOrDefault(i => i.GetProperty("InstituteName").GetString() == entity);
                var edu = inst.ValueKind == JsonValueKind.Object ? inst.GetProperty("Education").GetString() : null;
                var rows = st.Rows(st.Students.Where(s => s.Education == edu), null, f, t)
                    .Where(x => cats.Length == 0 || cats.Any(c => x.Status.ToString().Contains(c, StringComparison.OrdinalIgnoreCase))).OrderBy(x => x.L.Start).ThenBy(x => x.S.Name).ToList();
                var id = Guid.NewGuid().ToString("N");
                st.ExportedCsv[id] = string.Join("\r\n", new[] { "Date;Start;End;Activity;Course;Login;StudieNr;Name;Status;Minutes;AbsenceMinutes;Reason;StudentReason" }.Concat(rows.Select(x =>
                    string.Join(";", new[] { x.L.Date.ToString("yyyy-MM-dd"), x.L.Start.ToString("HH:mm"), x.L.End.ToString("HH:mm"), x.L.Act.Code, x.L.Act.Course, x.S.Login, x.S.StudieNr, x.S.Name, x.Status.ToString(), x.Total.ToString(), x.Absence.ToString(), x.Reason, x.StudentReason }
                        .Select(v => "\"" + (v ?? "").Replace("\"", "\"\"") + "\""))))) + "\r\n";
                st.ExportedFiles.Add(new ExportedFile { entityName = entity, createdDate = st.Now, fromDate = f, toDate = t, fileDownloadLink = $"exports/{id}.csv" });
                return J(rows.Count);
            }
        });
        g.MapGet("/ExportData/GetExportedFiles", () => { lock (st.Lock) return J(st.ExportedFiles.ToList()); });
        // The export list's download link: a plain link the browser follows without the API's token, so it lies outside
        // absenceservice/ and is known only by its unguessable name.
        app.MapGet("/exports/{id}.csv", (string id) =>
        {
            lock (st.Lock)
                return st.ExportedCsv.TryGetValue(id, out var csv) ? Results.Text("\uFEFF" + csv, "text/csv; charset=utf-8") : Results.NotFound();
        });
    }

    // ---------- building blocks ----------
    static List<SeedActivity> Acts(Store st, string code) => st.Activity(code) is { } a ? new List<SeedActivity> { a } : new List<SeedActivity>();
    static List<SeedStudent> One(Store st, HttpRequest r) => st.Student(Q(r, "searchObject")) is { } s ? new List<SeedStudent> { s } : new List<SeedStudent>();
    static int? Age(SeedStudent s, DateTime today) => today.Year - s.Birthday.Year - (today.DayOfYear < s.Birthday.DayOfYear ? 1 : 0);

    static (IEnumerable<SeedStudent>, IEnumerable<SeedActivity>) Target(Store st, string key, ELDANOR.Common.ObjectTypes type, bool activeOnly)
    {
        switch (type)
        {
            case ELDANOR.Common.ObjectTypes.Activity: { var a = Acts(st, key); return (st.StudentsOf(a, activeOnly), a); }
            case ELDANOR.Common.ObjectTypes.Course: { var a = st.ActivitiesOfCourse(key).ToList(); return (st.StudentsOf(a, activeOnly), a); }
            case ELDANOR.Common.ObjectTypes.Teacher:
            case ELDANOR.Common.ObjectTypes.Employee: { var a = st.ActivitiesOfTeacher(key).ToList(); return (st.StudentsOf(a, activeOnly), a); }
            default: return (st.Student(key) is { } s ? new[] { s } : Array.Empty<SeedStudent>(), null);
        }
    }

    public static AbsenceData Data(Store st, SeedStudent s, List<Row> rows, string reason = "") => new()
    {
        SLI_ID = s.Sli, name = s.Name, login = s.Login, IsActive = s.Active, ActiveOnActivity = s.Active, reason = reason ?? "",
        TotalMinutes = rows.Sum(x => x.Total), Late = rows.Sum(x => x.Late), Legal = rows.Sum(x => x.Legal), Illegal = rows.Sum(x => x.Illegal), Present = rows.Sum(x => x.Present),
        Trend = Store.TrendPercent(rows), hasNotes = st.Notes.Any(n => n.Sli == s.Sli)
    };

    // One AbsenceData per student of the activities; inActs: count only those activities' lessons, else all the student's lessons.
    static List<AbsenceData> PerStudent(Store st, List<SeedActivity> acts, bool activeOnly, DateTime f, DateTime t, bool inActs) =>
        st.StudentsOf(acts, activeOnly).Select(s => Data(st, s, st.Rows(new[] { s }, inActs ? acts : null, f, t))).ToList();

    static WebStudent Info(Store st, SeedStudent s)
    {
        var acts = st.ActivitiesOf(s).ToList();
        return new WebStudent
        {
            CurrentSLI_ID = s.Sli, CurrentStudentLogin = s.Login, DisplayName = s.Name, SSN = s.Ssn, Address = s.Address, Zipcode = s.Zip, City = s.City, Email = s.Email, Mobile = s.Mobile,
            Education = s.Education, Birthday = s.Birthday, Age = Age(s, st.Today), GeoLat = (decimal)s.Lat, GeoLng = (decimal)s.Lng, BeawareNote = s.BeAware ?? "",
            Guardian1_DisplayName = s.Guardian ?? "", Guardian1_Phone = s.GuardianPhone ?? "", GuardianFound = !string.IsNullOrEmpty(s.Guardian), Place = st.Seed.School.GetProperty("name").GetString(),
            IsEducationActive = s.Active, IsSchoolPeriodActive = s.Active, EducationStartDate = st.FirstDay, EducationEndDate = st.LastDay, SchoolPeriodStartDate = st.FirstDay, SchoolPeriodEndDate = st.LastDay,
            SearchableCV = s.SearchableCV, IndependentUseOfJobLog = s.IndependentUseOfJobLog, ImageUrl = "",
            IsMonitored = st.Watched.ContainsKey(s.Sli), MonitoringGroup = st.Watched.TryGetValue(s.Sli, out var w) ? w.Reason : null
        };
    }

    public static AbsenceDaysResult Tendency(Store st, IEnumerable<SeedStudent> students, IEnumerable<SeedActivity> acts, DateTime from, DateTime to)
    {
        var set = students.ToList();
        var rows = st.Rows(set, acts, from, to);
        var past = st.Rows(set, acts, st.FirstDay, from.AddDays(-1));
        var future = st.FutureLessons(set, acts);
        var all = past.Concat(rows).ToList();
        var change = Store.TrendChange(rows);
        return new AbsenceDaysResult
        {
            Events = rows.GroupBy(x => x.L.Date).OrderBy(x => x.Key).Select(x => new AbsenceDay
            {
                Day = x.Key, Minutes = x.Sum(y => y.Total), AbsenceMinutes = x.Sum(y => y.Absence), Late = x.Sum(y => y.Late), Legal = x.Sum(y => y.Legal), Illegal = x.Sum(y => y.Illegal),
                AbsencePercent = Store.Percent(x.Sum(y => y.Absence), x.Sum(y => y.Total))
            }).ToList(),
            Past = new PastInfo { Minutes = past.Sum(x => x.Total), AbsenceMinutes = past.Sum(x => x.Absence) },
            Future = new FutureInfo { FutureEndDate = future.Count > 0 ? future.Max(x => x.L.Date) : st.LastDay, LessonCount = future.Count, Minutes = future.Sum(x => x.L.Minutes) },
            Trend = new TrendInfo { Trend = Store.Percent(all.Sum(x => x.Absence), all.Sum(x => x.Total)), TrendPercent = Math.Abs(change), IsIncreasing = change > 0 }
        };
    }

    static BarChartResult BarChart(List<Row> rows)
    {
        var weeks = rows.GroupBy(x => (ISOWeek.GetYear(x.L.Date), ISOWeek.GetWeekOfYear(x.L.Date))).OrderBy(x => x.Key).ToList();
        return new BarChartResult
        {
            Weeks = weeks.Select(w => w.Key.Item2).ToArray(),
            Items = weeks.Select(w => new BarChartItem
            {
                Year = w.Key.Item1, WeekNumber = w.Key.Item2, FirstDate = ISOWeek.ToDateTime(w.Key.Item1, w.Key.Item2, DayOfWeek.Monday),
                Late = w.Sum(x => x.Late), Legal = w.Sum(x => x.Legal), Illegal = w.Sum(x => x.Illegal), Present = w.Sum(x => x.Present), Total = w.Sum(x => x.Total)
            }).ToArray()
        };
    }

    static List<AbsenceEvent> Events(Store st, List<Row> rows) => rows.Where(x => x.Status != AbsenceCodes.Attended).OrderByDescending(x => x.L.Start).Select(x =>
    {
        var c = st.Course(x.L.Act.Course);
        return new AbsenceEvent
        {
            EventId = x.L.Id, ServerId = 1, LessonNumber = x.L.Number.ToString(), StudentLogin = x.S.Login, SliId = x.S.Sli, StudentName = x.S.Name,
            Activity = x.L.Act.Code, ActivityDisplayName = x.L.Act.Description, ActivityShortDescription = x.L.Act.Short, ActivityDescription = x.L.Act.Description, ActivityType = x.L.Act.Type,
            Course = c?.Code, CourseDescription = c?.Description, CourseShortDescription = c?.Short, StudentReason = x.StudentReason, StartDate = x.L.Date, StartTime = x.L.Start, EndTime = x.L.End,
            Status = x.Status, MinutesAbsence = x.Absence, MinutesTotal = x.Total, Note = x.Reason, AdminNote = "", VisibleForStudent = true, Verified = true,
            ReasonMaxreceivetimestamp = x.L.Date.AddDays(st.Seed.AbsenceSettings.GetProperty("StudentReasonDaysBack").GetInt32())
        };
    }).ToList();

    static List<ContinuousDay> Days(List<Row> rows) => rows.GroupBy(x => (x.S, x.L.Date)).OrderBy(x => x.Key.S.Name).ThenBy(x => x.Key.Date).Select(x => new ContinuousDay
    {
        SLI_ID = x.Key.S.Sli, StartDate = x.Key.Date, studentname = x.Key.S.Name, login = x.Key.S.Login,
        LessonsThere = x.Count(y => y.Present > 0), AvailableMinutes = x.Sum(y => y.Total), AbsMinutes = x.Sum(y => y.Absence)
    }).ToList();

    static List<NewNote> Notes(Store st, int? sli, DateTime from, DateTime to, string me) => st.Notes.Where(n => n.Sli == sli && n.Date.Date >= from.Date && n.Date.Date <= to.Date).OrderByDescending(n => n.Date).Select(n => new NewNote
    {
        ID = n.Id, SLI_ID = n.Sli, owner = n.Owner, ownerdomain = "eldanor.local", fullname = st.Employee(n.Owner)?.Name ?? n.Owner, UserGroup = n.UserGroup, notedate = n.Date, text = n.Text,
        notetype = (NoteType)n.Type, type = (NoteType)n.Type, VisibleForStudent = n.Visible, isVisibleForStudent = n.Visible, currentOwner = n.Owner == me, editable = n.Owner == me, isELDANORNote = true
    }).ToList();

    static List<TeacherActivity> TeacherActivities(Store st, IEnumerable<SeedActivity> acts, DateTime f, DateTime t) => acts.Select(a => new TeacherActivity
    {
        Activity = a.Code, ActivityType = a.Type, Description = a.Description, LastDate = st.Lessons.Where(l => l.Act == a && l.Date <= st.Today).Select(l => l.Date).DefaultIfEmpty(st.Today).Max()
    }).ToList();

    static List<CourseType> CourseTypes(Store st, IEnumerable<SeedActivity> acts, DateTime f, DateTime t) => acts.Where(a => a.Course != null).Select(a => new CourseType
    {
        Activity = a.Code, ActivityType = a.Type, Course = a.Course, CourseLevel = st.Course(a.Course)?.Level, Description = st.Course(a.Course)?.Description,
        LastDate = st.Lessons.Where(l => l.Act == a && l.Date <= st.Today).Select(l => l.Date).DefaultIfEmpty(st.Today).Max()
    }).ToList();

    static List<MissingRegistration> Missing(Store st, IEnumerable<SeedActivity> acts, DateTime f, DateTime t, bool approved)
    {
        var set = acts.ToHashSet();
        return st.Lessons.Where(l => set.Contains(l.Act) && !l.Registered && l.Date <= st.Today && l.Date >= f.Date && l.Date <= t.Date && l.ApprovedNoReg == approved).Select(l => new MissingRegistration
        {
            Activity = l.Act.Code, ActivityDisplayName = l.Act.Description, ActivityShortDescription = l.Act.Short, ActivityType = l.Act.Type, Course = l.Act.Course, CourseDescription = st.Course(l.Act.Course)?.Description,
            StartTime = l.Start.ToString("HH:mm"), EndTime = l.End.ToString("HH:mm"), LastDate = l.Date, HasRegister = false, SkemaBegivenhed_ID = l.Id, SkemaBrikkerAdminServers_ID = "1",
            Username = l.Act.Teacher, FullName = st.Employee(l.Act.Teacher)?.Name
        }).ToList();
    }

    static List<ReportInterval> Intervals(Store st)
    {
        var t = st.Today;
        var yearStart = new DateTime(t.Month >= 8 ? t.Year : t.Year - 1, 8, 1);
        int count = st.Students.Count(s => s.Active);
        return new List<ReportInterval>
        {
            new() { Type = ReportIntervalEnum.ThisYear, FromDate = yearStart, ToDate = t, StudentsCount = count },
            new() { Type = ReportIntervalEnum.CurrentMonth, FromDate = new DateTime(t.Year, t.Month, 1), ToDate = t, StudentsCount = count },
            new() { Type = ReportIntervalEnum.Magic, FromDate = t.AddDays(-st.Seed.AbsenceSettings.GetProperty("DaysBack").GetInt32()), ToDate = t, StudentsCount = count },
            new() { Type = ReportIntervalEnum.Custom, FromDate = t.AddDays(-30), ToDate = t, StudentsCount = count }
        };
    }

    static object UserInfo(Store st, string me, string culture)
    {
        var labels = st.Seed.Labels.FirstOrDefault(l => !string.IsNullOrEmpty(culture) && (l.Key == culture || culture.StartsWith(l.Key.Split('-')[0]))).Value;
        if (labels.ValueKind == JsonValueKind.Undefined) labels = st.Seed.Labels.First().Value;
        var abs = st.Seed.AbsenceSettings.Deserialize<AbsenceSettings>();
        abs.AbsenceShowLegal = abs.AbsenceShowIllegal = abs.AbsenceShowLate = true;
        abs.PresentLabel = labels.GetProperty("PresentLabel").GetString(); abs.LateLabel = labels.GetProperty("LateLabel").GetString();
        abs.LegalLabel = labels.GetProperty("LegalLabel").GetString(); abs.IllegalLabel = labels.GetProperty("IllegalLabel").GetString();
        abs.ReportInterval = Intervals(st)[0];
        abs.Pages = new List<ELDANOR.Common.App.AbsencePage> { ELDANOR.Common.App.AbsencePage.Graphs, ELDANOR.Common.App.AbsencePage.Occurrences, ELDANOR.Common.App.AbsencePage.Courses, ELDANOR.Common.App.AbsencePage.Activities };
        // The signed-in user (setting CurrentUser): an employee of the seed, or a student (who then sees the student's own page).
        var e = st.Employee(me);
        var pupil = e == null ? st.Student(me) : null;
        var names = (e?.Name ?? pupil?.Name ?? me ?? "").Split(' ', 2);
        var uv = new ELDANOR.Data.Models.UserVariables { UserName = pupil?.Login ?? me, Domain = "eldanor.local", FirstName = names[0], LastName = names.Length > 1 ? names[1] : "", FullNameDisplay = e?.Name ?? pupil?.Name ?? me, FirstNameDisplay = names[0], ShowCPR = pupil == null, SLI_ID = pupil?.Sli ?? 0, UserType = pupil == null ? "Employee" : "Student" };
        uv.Absence.AllowStudentsReason = abs.AllowStudentsReason;
        uv.Absence.StudentReasonDaysBack = abs.StudentReasonDaysBack;
        return new
        {
            webSiteSettings = st.Seed.SiteSettings,
            languageSettings = labels,
            absSettings = abs,
            userVariables = uv,
            accessLevel = pupil != null ? AccessLevel.Student : e?.Role == "Headmaster" ? AccessLevel.InstitutionLeader : AccessLevel.Teacher,
            userImage = ""
        };
    }
}
