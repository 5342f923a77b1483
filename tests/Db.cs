using System.Text.RegularExpressions;

namespace Tests;

/// <summary>
/// The project root, and the connection string of 001_Business/appsettings.json (or FDB_CONNECTION when set).
/// </summary>
public static class Db
{
    public static readonly string Root = FindRoot();

    public static readonly string ConnectionString = Environment.GetEnvironmentVariable("FDB_CONNECTION")
        ?? Regex.Match(File.ReadAllText(Path.Combine(Root, "001_Business", "appsettings.json")), "\"FDbcontext\":\\s*\"([^\"]*)\"").Groups[1].Value;

    private static string FindRoot()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "001_Business", "appsettings.json")))
        {
            dir = Path.GetDirectoryName(dir);
        }
        return dir;
    }
}
