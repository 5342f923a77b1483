/*
 * Configures and starts the web app: MVC with JSON options, cookie sign-in that sends anonymous
 * users to /Home/Login, one shared FDbcontext and a set of per-request business services. A
 * request passes static files, routing, authentication and authorization, then an inline step that
 * writes an access log row for signed-in users, and then reaches a controller or the PNG endpoint.
 * The logging step resolves the same scoped ICurrentUserService instance that controllers get
 * within that request.
 */
using Business;
using Business.Affix;
using Business.App;
using Business.Depart;
using Business.Flow;
using Business.Home;
using Business.Privilege;
using Business.Report;
using Business.Setting;
using Business.SyncApi;
using Business.Table;
using Microsoft.AspNetCore.Authentication.Cookies;
using Model;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllersWithViews()
    .AddJsonOptions(options =>
    {
        // A null naming policy keeps property names exactly as declared, so an upper-case property
        // such as RPTID is written as RPTID in JSON.
        options.JsonSerializerOptions.PropertyNamingPolicy = null;
        // Public fields are serialized as well as properties.
        options.JsonSerializerOptions.IncludeFields = true;
        // Lets a quoted number such as "5" in a request body bind to a numeric property.
        options.JsonSerializerOptions.NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString;
    });
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
    .AddCookie(options => options.LoginPath = "/Home/Login");
builder.Services.AddHttpContextAccessor();
// One FDbcontext, built from the FDbcontext connection string, is shared by every request and
// every scoped service.
builder.Services.AddSingleton(new FDbcontext(builder.Configuration.GetConnectionString("FDbcontext")));
// Scoped means one instance per request, so the user that CurrentUserService caches lives for a
// single request.
builder.Services.AddScoped<ICurrentUserService, CurrentUserService>();
builder.Services.AddScoped<IHomeService, HomeService>();
builder.Services.AddScoped<IPrivilegeService, PrivilegeService>();
builder.Services.AddScoped<ISettingService, SettingService>();
builder.Services.AddScoped<IDepartService, DepartService>();
builder.Services.AddScoped<IReportService, ReportService>();
builder.Services.AddScoped<IFlowService, FlowService>();
builder.Services.AddScoped<IAppService, AppService>();
builder.Services.AddScoped<IAffixService, AffixService>();
builder.Services.AddScoped<ISyncApiService, SyncApiService>();
builder.Services.AddScoped<ITableService, TableService>();

var app = builder.Build();

// A file this middleware finds is answered here and the pipeline stops, so static files are not
// written to the access log.
app.UseStaticFiles();
app.UseRouting();
// Authentication has to run before the logging step below, or context.User would not yet carry the
// cookie identity.
app.UseAuthentication();
app.UseAuthorization();
// every request of a signed-in user goes into the access log (Setting/Log)
app.Use(async (context, next) =>
{
    // Anonymous requests skip logging and go straight on.
    if (context.User.Identity.IsAuthenticated)
    {
        context.RequestServices.GetRequiredService<FDbcontext>().Sz_accesslog.Insert(new Sz_accesslog
        {
            URL = context.Request.Host.Value + context.Request.Path.Value,
            IP = context.Connection.RemoteIpAddress?.ToString(),
            USERID = context.RequestServices.GetRequiredService<ICurrentUserService>().GetCurrentUserID(),
            ADDTIME = DateTime.Now
        });
    }
    // The log row is inserted before the rest of the pipeline runs, so it is written even if the
    // action later fails.
    await next();
});
// With an empty path the app opens Home/Login; id is optional.
app.MapControllerRoute("default", "{controller=Home}/{action=Login}/{id?}");
// the tree icons the services name (/images/tree_node*.png) have no art: a blank placeholder
app.MapGet("/images/{name}.png", () => Results.Bytes(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII="), "image/png"));

app.Run();

public partial class Program
{
}
