using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using Business.Home;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Model;
using Xunit;

namespace Tests;

/// <summary>
/// The web program as Program.cs builds it, on the MariaDB of the connection setting.
/// </summary>
public sealed class App : WebApplicationFactory<Program>
{
    public const string Password = "abc123";

    /// <summary>
    /// The web root of the program under test (uploads, plug-ins), apart from the project's own wwwroot.
    /// </summary>
    public static readonly string WebRoot = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "enterprise-wwwroot-" + Environment.ProcessId)).FullName;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseContentRoot(Path.Combine(Db.Root, "001_Business"));
        builder.UseWebRoot(WebRoot);
        builder.UseSetting("ConnectionStrings:FDbcontext", Db.ConnectionString);
    }

    public FDbcontext Data => Services.GetRequiredService<FDbcontext>();

    /// <summary>
    /// Registers a new user (the administrator of a new department) through HomeService.
    /// </summary>
    public Org_user NewUser()
    {
        // Twelve hex digits of a fresh GUID keep each login name unique in the shared database.
        string name = "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
        using IServiceScope scope = Services.CreateScope();
        Result r = scope.ServiceProvider.GetRequiredService<IHomeService>().Register(new RegisterDto { YHM = name, NC = "用户" + name, PWD = Password, PWD2 = Password, EMAIL = name + "@example.com" });
        Assert.True(r.Success, r.ErrorString);
        return Data.Org_user.Fetch(new Org_user { LOGINNAME = name });
    }

    /// <summary>
    /// A request scope whose HttpContext is signed in as the user, as the cookie of HomeService.LoginAsync would.
    /// </summary>
    public Session As(Org_user user) => new Session(Services.CreateScope(), user);

    /// <summary>
    /// An HTTP client signed in through POST /Home/Login.
    /// </summary>
    public HttpClient Client(Org_user user)
    {
        // Redirects are not followed, so a redirect surfaces as a non-success status that Post
        // rejects.
        HttpClient client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        // Every user made by NewUser has the shared Password.
        JsonElement login = Post(client, "/Home/Login", new { YHM = user.LOGINNAME, PWD = Password });
        Assert.True(login.GetProperty("Success").GetBoolean());
        return client;
    }

    public static JsonElement Post(HttpClient client, string url, object body)
    {
        HttpResponseMessage response = client.PostAsJsonAsync(url, body).Result;
        Assert.True(response.IsSuccessStatusCode, url + " " + response.StatusCode);
        return JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement;
    }
}

public sealed class Session : IDisposable
{
    private readonly IServiceScope scope;
    private readonly HttpContext previous;

    public Session(IServiceScope scope, Org_user user)
    {
        this.scope = scope;
        // A non-empty authentication type makes the identity count as authenticated.
        var identity = new ClaimsIdentity(new[] { new Claim("ID", user.ID.ToString()), new Claim("name", user.LOGINNAME) }, "Cookies");
        Context = new DefaultHttpContext { RequestServices = scope.ServiceProvider, User = new ClaimsPrincipal(identity) };
        Context.Request.Host = new HostString("localhost");
        // The accessor's current context is kept so Dispose can put it back; tests nest one
        // session inside another.
        previous = Get<IHttpContextAccessor>().HttpContext;
        Get<IHttpContextAccessor>().HttpContext = Context;
    }

    public DefaultHttpContext Context { get; }

    public T Get<T>() => scope.ServiceProvider.GetRequiredService<T>();

    public void Dispose()
    {
        // Restore before disposing the scope, since Get resolves the accessor through it.
        Get<IHttpContextAccessor>().HttpContext = previous;
        scope.Dispose();
    }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<App>
{
}
