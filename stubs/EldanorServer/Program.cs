// Stand-in of the ELDANOR web server (the real one cannot be had): serves AttendanceStatistics.Web (005) at / and the
// ConsentModule (004) under /consent/, and answers their API calls from the in-memory Store (seed.json plus what they write).
using EldanorServer;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets(); // the two apps' files, from their projects' build output, in any environment
var app = builder.Build();
var cfg = app.Configuration;
var store = new Store(Path.Combine(AppContext.BaseDirectory, cfg["Seed"] ?? "seed.json"));
var token = cfg["Token"];

// Plain sign-in stand-in: the API answers only to the configured token (header Eldanor-Token or Authorization),
// or to the session cookie that loading the consent module's pages sets (the module sends no token of its own).
app.Use(async (ctx, next) =>
{
    var path = ctx.Request.Path;
    if (path.StartsWithSegments("/absenceservice") || path.StartsWithSegments("/consent/api"))
    {
        var sent = new[] { ctx.Request.Headers["Eldanor-Token"].ToString(), ctx.Request.Headers.Authorization.ToString().Replace("Bearer ", ""), ctx.Request.Cookies["eldanor-session"] };
        if (!sent.Contains(token)) { ctx.Response.StatusCode = 401; return; }
    }
    else if (path.Value == "/consent") { ctx.Response.Redirect("/consent/"); return; } // the app's base href is /consent/
    else if (path.StartsWithSegments("/consent"))
        ctx.Response.Cookies.Append("eldanor-session", token, new CookieOptions { HttpOnly = true, Path = "/consent" });
    await next();
});

AbsenceApi.Map(app, store, cfg);
ConsentApi.Map(app, store, cfg);

// The apps' files (their fingerprinted _framework files too) as static web assets; UseBlazorFrameworkFiles would branch
// /_framework off before these endpoints run, so the assets are mapped as endpoints instead.
app.MapStaticAssets();
app.MapFallbackToFile("/consent/{*path:nonfile}", "consent/index.html");
app.MapFallbackToFile("index.html");

app.Run();
