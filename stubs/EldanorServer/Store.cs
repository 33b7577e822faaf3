// Stand-in of the ELDANOR web server (the real one cannot be had): the school's data, loaded from seed.json,
// held in memory with what the apps write, and the registrations every statistic is computed from.
using System.Globalization;
using System.Text.Json;
using ELDANOR.Common.Absence;

namespace EldanorServer;

public class SeedStudent
{
    public int Sli { get; set; }
    public string Login { get; set; }
    public string Given { get; set; }
    public string Sur { get; set; }
    public string StudieNr { get; set; }
    public string Ssn { get; set; }
    public DateTime Birthday { get; set; }
    public string Address { get; set; }
    public string Zip { get; set; }
    public string City { get; set; }
    public double Lat { get; set; }
    public double Lng { get; set; }
    public string Mobile { get; set; }
    public string Email { get; set; }
    public string Education { get; set; }
    public bool Active { get; set; }
    public string Guardian { get; set; }
    public string GuardianPhone { get; set; }
    public string BeAware { get; set; }
    public DateTime? SearchableCV { get; set; }
    public DateTime? IndependentUseOfJobLog { get; set; }
    public string Name => Given + " " + Sur;
}

public class SeedEmployee { public string Login { get; set; } public string Name { get; set; } public string Role { get; set; } }
public class SeedCourse { public string Code { get; set; } public string Level { get; set; } public string Description { get; set; } public string Short { get; set; } }
public class SeedActivity
{
    public string Code { get; set; }
    public string Type { get; set; }
    public string Description { get; set; }
    public string Short { get; set; }
    public string Teacher { get; set; }
    public string Course { get; set; }
    public List<string> Students { get; set; } = new();
    public List<int[]> Schedule { get; set; } = new();
}
public class SeedRegistration
{
    public string Student { get; set; }
    public string Activity { get; set; }
    public bool AllDay { get; set; }
    public int DaysAgo { get; set; }
    public int Status { get; set; }
    public int? Minutes { get; set; }
    public string Reason { get; set; }
    public string StudentReason { get; set; }
}
public class SeedUnregistered { public string Activity { get; set; } public int DaysAgo { get; set; } public bool Approved { get; set; } }
public class SeedGrade { public string Student { get; set; } public string Course { get; set; } public int DaysAgo { get; set; } public string Grade { get; set; } public string Type { get; set; } public string TypeDescription { get; set; } public string Form { get; set; } }
public class SeedSms { public string Student { get; set; } public int DaysAgo { get; set; } public string Message { get; set; } }
public class SeedNote { public string Student { get; set; } public string Owner { get; set; } public int DaysAgo { get; set; } public int Type { get; set; } public string Text { get; set; } public bool Visible { get; set; } }
public class SeedMonitored { public string Student { get; set; } public string Reason { get; set; } public int Days { get; set; } public string By { get; set; } }

public class Seed
{
    public JsonElement School { get; set; }
    public int WeeksBack { get; set; }
    public int WeeksForward { get; set; }
    public List<string[]> LessonTimes { get; set; }
    public List<SeedEmployee> Employees { get; set; }
    public List<SeedCourse> Courses { get; set; }
    public List<SeedActivity> Activities { get; set; }
    public List<SeedStudent> Students { get; set; }
    public List<SeedRegistration> Registrations { get; set; }
    public List<SeedUnregistered> Unregistered { get; set; }
    public List<SeedGrade> Grades { get; set; }
    public List<SeedSms> Sms { get; set; }
    public List<SeedNote> Notes { get; set; }
    public List<SeedMonitored> Monitored { get; set; }
    public JsonElement SmsTemplates { get; set; }
    public JsonElement SiteSettings { get; set; }
    public Dictionary<string, JsonElement> Labels { get; set; }
    public JsonElement AbsenceSettings { get; set; }
    public JsonElement Translations { get; set; }
    public JsonElement Consent { get; set; }
}

// One scheduled lesson of an activity.
public class Lesson
{
    public string Id;
    public SeedActivity Act;
    public DateTime Date;
    public int Number;
    public DateTime Start;
    public DateTime End;
    public bool Registered = true;
    public bool ApprovedNoReg;
    public int Minutes => (int)(End - Start).TotalMinutes;
}

// A registration that differs from "attended" (too late, approved or illegal absence).
public class Registration
{
    public AbsenceCodes Status;
    public int Minutes;
    public string Reason;
    public string StudentReason;
}

// One student in one registered lesson, with what was registered.
public record Row(SeedStudent S, Lesson L, AbsenceCodes Status, int Late, int Legal, int Illegal, string Reason, string StudentReason)
{
    public int Total => L.Minutes;
    public int Absence => Late + Legal + Illegal;
    public int Present => Total - Absence;
}

public class Note
{
    public int Id; public int Sli; public string Owner; public DateTime Date; public int Type; public string Text; public bool Visible; public string UserGroup = "";
}
public class Sms { public int Sli; public DateTime Date; public string Message; public string From; }
public class Watch { public int Sli; public string Reason; public DateTime? EndDate; public string By; public JsonElement Options; }

public class Store
{
    public readonly object Lock = new();
    public Seed Seed;
    public DateTime Today = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified);
    public DateTime Now => DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
    public List<SeedStudent> Students;
    public List<SeedActivity> Activities;
    public List<Lesson> Lessons = new();
    public Dictionary<(string, string), Registration> Regs = new();
    public List<Note> Notes = new();
    public List<Sms> SmsLog = new();
    public Dictionary<int, Watch> Watched = new();
    public List<JsonElement> ErrorReports = new();
    public List<object> FollowUps = new();
    public List<object> ExportedFiles = new();
    public Dictionary<string, string> ExportedCsv = new();
    public int NextNoteId = 1;

    public Store(string seedPath)
    {
        Seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), new JsonSerializerOptions(JsonSerializerDefaults.Web));
        Students = Seed.Students;
        Activities = Seed.Activities;
        var first = Today.AddDays(-7 * Seed.WeeksBack);
        for (var d = first; d <= Today.AddDays(7 * Seed.WeeksForward); d = d.AddDays(1))
            foreach (var a in Activities)
                foreach (var s in a.Schedule.Where(s => s[0] == (int)d.DayOfWeek))
                {
                    var t = Seed.LessonTimes[s[1] - 1];
                    Lessons.Add(new Lesson { Id = $"{a.Code}-{d:yyyyMMdd}-{s[1]}", Act = a, Date = d, Number = s[1], Start = d + TimeSpan.Parse(t[0], CultureInfo.InvariantCulture), End = d + TimeSpan.Parse(t[1], CultureInfo.InvariantCulture), Registered = d <= Today });
                }
        Lessons = Lessons.OrderBy(l => l.Start).ToList();
        foreach (var u in Seed.Unregistered)
        {
            var l = LastLesson(u.Activity, Today.AddDays(-u.DaysAgo));
            if (l != null) { l.Registered = false; l.ApprovedNoReg = u.Approved; }
        }
        foreach (var r in Seed.Registrations)
        {
            var st = Student(r.Student);
            var day = Today.AddDays(-r.DaysAgo);
            var lessons = r.AllDay ? Lessons.Where(l => l.Date == day && l.Act.Students.Contains(st.Login)) : new[] { LastLesson(r.Activity, day) }.Where(l => l != null);
            foreach (var l in lessons)
                Regs[(st.Login, l.Id)] = new Registration { Status = (AbsenceCodes)r.Status, Minutes = r.Minutes ?? l.Minutes, Reason = r.Reason ?? "", StudentReason = r.StudentReason ?? "" };
        }
        foreach (var n in Seed.Notes)
            Notes.Add(new Note { Id = NextNoteId++, Sli = Student(n.Student).Sli, Owner = n.Owner, Date = Today.AddDays(-n.DaysAgo).AddHours(10), Type = n.Type, Text = n.Text, Visible = n.Visible });
        foreach (var m in Seed.Sms)
            SmsLog.Add(new Sms { Sli = Student(m.Student).Sli, Date = Today.AddDays(-m.DaysAgo).AddHours(9), Message = m.Message, From = "hlar" });
        foreach (var w in Seed.Monitored)
            Watched[Student(w.Student).Sli] = new Watch { Sli = Student(w.Student).Sli, Reason = w.Reason, EndDate = Today.AddDays(w.Days), By = w.By };
    }

    public DateTime FirstDay => Today.AddDays(-7 * Seed.WeeksBack);
    public DateTime LastDay => Today.AddDays(7 * Seed.WeeksForward);

    Lesson LastLesson(string activity, DateTime onOrBefore) => Lessons.LastOrDefault(l => l.Act.Code == activity && l.Date <= onOrBefore);

    public SeedStudent Student(string key) => string.IsNullOrEmpty(key) ? null :
        Students.FirstOrDefault(s => s.Login.Equals(key, StringComparison.OrdinalIgnoreCase) || s.Sli.ToString() == key || s.StudieNr == key);
    public SeedStudent Student(int sli) => Students.FirstOrDefault(s => s.Sli == sli);
    public SeedActivity Activity(string code) => Activities.FirstOrDefault(a => a.Code.Equals(code ?? "", StringComparison.OrdinalIgnoreCase));
    public SeedCourse Course(string code) => Seed.Courses.FirstOrDefault(c => c.Code.Equals(code ?? "", StringComparison.OrdinalIgnoreCase));
    public SeedEmployee Employee(string login) => Seed.Employees.FirstOrDefault(e => e.Login.Equals(login ?? "", StringComparison.OrdinalIgnoreCase));
    public IEnumerable<SeedActivity> ActivitiesOf(SeedStudent s) => Activities.Where(a => a.Students.Contains(s.Login));
    public IEnumerable<SeedActivity> ActivitiesOfCourse(string course) => Activities.Where(a => a.Course != null && a.Course.Equals(course ?? "", StringComparison.OrdinalIgnoreCase));
    public IEnumerable<SeedActivity> ActivitiesOfTeacher(string login) => Activities.Where(a => a.Teacher.Equals(login ?? "", StringComparison.OrdinalIgnoreCase));
    public IEnumerable<SeedStudent> StudentsOf(IEnumerable<SeedActivity> acts, bool activeOnly) =>
        Students.Where(s => acts.Any(a => a.Students.Contains(s.Login)) && (!activeOnly || s.Active));

    // The registered lessons of these students (in these activities, when given) from..to (never after today).
    public List<Row> Rows(IEnumerable<SeedStudent> students, IEnumerable<SeedActivity> acts, DateTime from, DateTime to)
    {
        var set = students.ToList();
        var actSet = acts?.ToHashSet();
        var rows = new List<Row>();
        foreach (var l in Lessons.Where(l => l.Registered && l.Date >= from.Date && l.Date <= to.Date && l.Date <= Today && (actSet == null || actSet.Contains(l.Act))))
            foreach (var s in set.Where(s => l.Act.Students.Contains(s.Login)))
            {
                Regs.TryGetValue((s.Login, l.Id), out var r);
                var status = r?.Status ?? AbsenceCodes.Attended;
                var m = Math.Min(r?.Minutes ?? 0, l.Minutes);
                rows.Add(new Row(s, l, status, status == AbsenceCodes.TooLate ? m : 0, status == AbsenceCodes.ApprovedAbsence ? m : 0,
                    status == AbsenceCodes.IllegalAbsence ? m : 0, r?.Reason ?? "", r?.StudentReason ?? ""));
            }
        return rows;
    }

    // Future lessons of these students after today up to the end of the schedule.
    public List<(SeedStudent S, Lesson L)> FutureLessons(IEnumerable<SeedStudent> students, IEnumerable<SeedActivity> acts)
    {
        var actSet = acts?.ToHashSet();
        var set = students.ToList();
        return Lessons.Where(l => l.Date > Today && (actSet == null || actSet.Contains(l.Act)))
            .SelectMany(l => set.Where(s => l.Act.Students.Contains(s.Login)).Select(s => (s, l))).ToList();
    }

    public static double Percent(int part, int whole) => whole == 0 ? 0 : Math.Round(part * 100.0 / whole, 2);

    // The first day of the later half of the rows' days: the two halves that the trends compare.
    static DateTime MiddleDay(List<Row> rows)
    {
        var days = rows.Select(r => r.L.Date).Distinct().OrderBy(d => d).ToList();
        return days[days.Count / 2];
    }

    // Change of the absence percentage from the first half of the rows' days to the second half.
    public static double TrendChange(List<Row> rows)
    {
        if (rows.Count == 0) return 0;
        var mid = MiddleDay(rows);
        var a = rows.Where(r => r.L.Date < mid).ToList();
        var b = rows.Where(r => r.L.Date >= mid).ToList();
        return Percent(b.Sum(r => r.Absence), b.Sum(r => r.Total)) - Percent(a.Sum(r => r.Absence), a.Sum(r => r.Total));
    }

    // The absence percentage of the later half of the rows' days, which the app's trend arrow compares with the whole
    // period's percentage; rounded to a whole number (AbsenceData.Trend) away from that percentage, so the arrow follows the change.
    public static int TrendPercent(List<Row> rows)
    {
        if (rows.Count == 0) return 0;
        var mid = MiddleDay(rows);
        var b = rows.Where(r => r.L.Date >= mid).ToList();
        double later = b.Sum(r => r.Absence) * 100.0 / b.Sum(r => r.Total), all = rows.Sum(r => r.Absence) * 100.0 / rows.Sum(r => r.Total);
        return (int)(later > all ? Math.Ceiling(later) : later < all ? Math.Floor(later) : Math.Round(later));
    }

    // The longest run of school days (days with lessons) on which the student attended no lesson.
    public static int LongestAbsentRun(List<Row> rows)
    {
        int best = 0, run = 0;
        foreach (var day in rows.GroupBy(r => r.L.Date).OrderBy(g => g.Key))
        {
            run = day.All(r => r.Present <= 0) ? run + 1 : 0;
            best = Math.Max(best, run);
        }
        return best;
    }
}
