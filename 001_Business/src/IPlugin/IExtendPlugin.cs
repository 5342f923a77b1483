/*
 * Contract for plugin classes loaded from DLLs: a single method takes a JSON string and returns a
 * string.
 */
namespace IPlugin
{
    /// <summary>
    /// 业务扩展插件：dll放在wwwroot/plugins/，在报表保存数据前后按触发时机调用；
    /// Execute收到表单值（含ID）的JSON，返回空串表示通过，否则返回错误信息
    /// </summary>
    public interface IExtendPlugin
    {
        string Execute(string json);
    }
}
