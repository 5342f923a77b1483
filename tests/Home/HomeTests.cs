/*
 * Covers registration, login, logout and the current-user service. Part runs over HTTP with a
 * cookie-keeping client and part directly through IHomeService inside a Session. Checks include
 * that the auth cookie carries no password claim, that the stored password is the MD5 of the plain
 * one, and that a self-registered user becomes an administrator owning a new department.
 */
using System.Net;
using Business;
using Business.Home;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;
using Model;
using Xunit;

namespace Tests.Home;

[Collection("app")]
public class HomeTests
{
    private readonly App app;

    public HomeTests(App app) => this.app = app;

    [Fact]
    public void RegisterLogInAndLogOutOverHttp()
    {
        // With redirects off, 302 responses and their Location headers can be checked directly.
        HttpClient client = app.CreateClient(new() { AllowAutoRedirect = false });
        // "h" plus 12 hex characters gives a unique login name of 13 characters.
        string name = "h" + Guid.NewGuid().ToString("N").Substring(0, 12);
        var form = new { YHM = name, NC = "新用户", PWD = App.Password, PWD2 = "abc124", EMAIL = name + "@example.com" };
        Assert.Equal("两次密码输入不一致！", App.Post(client, "/Home/Register", form).GetProperty("ErrorString").GetString());
        // The `with` expression copies the anonymous form and fixes only PWD2.
        Assert.True(App.Post(client, "/Home/Register", form with { PWD2 = App.Password }).GetProperty("Success").GetBoolean());

        // Without a login, the portal redirects.
        Assert.Equal(HttpStatusCode.Redirect, client.GetAsync("/Home/Portal").Result.StatusCode);
        HttpResponseMessage login = client.PostAsJsonAsync("/Home/Login", new { YHM = name, PWD = App.Password }).Result;
        Assert.Contains("\"Success\":true", login.Content.ReadAsStringAsync().Result);
        Assert.Equal(HttpStatusCode.OK, client.GetAsync("/Home/Portal").Result.StatusCode);
        // Split('=', 2) keeps any '=' inside the value. The value is then unprotected with the
        // cookie scheme's own ticket format to read its claims.
        string cookie = login.Headers.GetValues("Set-Cookie").Single().Split(';')[0].Split('=', 2)[1];
        var format = app.Services.GetRequiredService<IOptionsMonitor<CookieAuthenticationOptions>>().Get(CookieAuthenticationDefaults.AuthenticationScheme).TicketDataFormat;
        Assert.DoesNotContain(format.Unprotect(cookie).Principal.Claims, c => c.Value == App.Password); // no password in the cookie

        Assert.Equal(HttpStatusCode.Redirect, client.GetAsync("/Home/Logout").Result.StatusCode);
        HttpResponseMessage after = client.GetAsync("/Home/Portal").Result;
        Assert.StartsWith("/Home/Login", after.Headers.Location.PathAndQuery);

        Org_user user = app.Data.Org_user.Fetch(new Org_user { LOGINNAME = name });
        Assert.Equal(Business.UtilHelper.Common.Md5(App.Password), user.PASSWORD);
        Assert.Equal(1, user.ISADMIN);
        // The new department records the registering user as its USERID.
        Assert.Equal((int)user.ID, app.Data.Org_depart.Fetch(user.DEPARTID.Value).USERID);
    }

    [Fact]
    public void RegisterAndLoginChecks()
    {
        Org_user existing = app.NewUser();
        using Session s = app.As(existing);
        IHomeService home = s.Get<IHomeService>();
        RegisterDto Form(string name, string email) => new RegisterDto { YHM = name, NC = "n", PWD = App.Password, PWD2 = App.Password, EMAIL = email };

        Assert.Equal("用户名已存在！", home.Register(Form(existing.LOGINNAME, "other@example.com")).ErrorString);
        Assert.Equal("邮箱已存在！", home.Register(Form("fresh" + existing.ID, existing.EMAIL)).ErrorString);
        Assert.Equal("用户名必须是字母，数字和下划线！", home.Register(Form("张三", "x@example.com")).ErrorString);

        // LoginAsync works with the session's HttpContext, which resolves services through
        // RequestServices.
        s.Context.RequestServices = s.Get<IServiceProvider>();
        Assert.Equal("用户名或密码错误，请重新输入。", home.LoginAsync(new LoginDto { YHM = existing.LOGINNAME, PWD = "wrong1" }).Result.ErrorString);
        // With STATUS 0, even the correct password gets the not-activated message.
        existing.STATUS = 0;
        app.Data.Org_user.Update(existing);
        Assert.Equal("该用户名暂未激活", home.LoginAsync(new LoginDto { YHM = existing.LOGINNAME, PWD = App.Password }).Result.ErrorString);
    }

    [Fact]
    public void CurrentUserComesFromTheSignedInPrincipal()
    {
        Org_user user = app.NewUser();
        // The role ids are saved before the Session is opened, and the service returns them as
        // stored.
        user.ROLEIDS = "3,4";
        app.Data.Org_user.Update(user);
        using Session s = app.As(user);
        ICurrentUserService current = s.Get<ICurrentUserService>();

        Assert.Equal(user.ID, current.GetCurrentUserID());
        Assert.Equal(user.CNNAME, current.GetCurrentUserName());
        Assert.Equal("3,4", current.GetCurrentUserRoleIDS());
        Assert.True(current.IsAdmin());
        Assert.Equal(user.DEPARTID, (int)current.GetCurrentDepart().ID);
    }
}
