using System.Text.Json;
using IPlugin;

namespace ExtendPlugin;

/// <summary>
/// Refuses a record that has a value holding "拒绝"; lets every other record through.
/// </summary>
public class RefusePlugin : IExtendPlugin
{
    public string Execute(string json)
    {
        bool refuse = JsonDocument.Parse(json).RootElement.EnumerateObject().Any(p => p.Value.ToString().Contains("拒绝"));
        return refuse ? "插件拒绝保存" : string.Empty;
    }
}
