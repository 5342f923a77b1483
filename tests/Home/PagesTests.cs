/*
 * Finds every controller action that answers a GET with a page, using reflection. Each URL is
 * requested as a freshly signed-in user, and the page must return 200 and contain a <main>
 * element.
 */
using System.Net;
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Xunit;

namespace Tests.Home;

[Collection("app")]
public class PagesTests
{
    private readonly App app;

    public PagesTests(App app) => this.app = app;

    /// <summary>
    /// Every action of the program that answers a GET with a page (not a [HttpPost] JSON action).
    /// </summary>
    public static IEnumerable<object[]> Pages() =>
        typeof(Business.Home.HomeController).Assembly.GetTypes()
            .Where(t => typeof(Controller).IsAssignableFrom(t))
            .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(m => m.ReturnType == typeof(IActionResult) && m.GetCustomAttribute<HttpPostAttribute>() == null && m.Name != "Download")
                .Select(m => new object[] { "/" + t.Name.Replace("Controller", "") + "/" + m.Name }));

    [Theory]
    [MemberData(nameof(Pages))]
    public void EveryPageRendersForASignedInUser(string url)
    {
        // Each URL gets a new user and client, so pages share no session state.
        HttpResponseMessage response = app.Client(app.NewUser()).GetAsync(url).Result;
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("<main>", response.Content.ReadAsStringAsync().Result);
    }
}
