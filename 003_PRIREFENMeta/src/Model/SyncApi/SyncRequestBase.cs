/*
 * Data holds JSON as text, which needs its own deserialization step.
 */
namespace Model;

/// <summary>
/// 外部系统请求：Data为对应接口请求对象的JSON
/// </summary>
public class SyncRequestBase
{
    public string AppID { get; set; }

    public string FunctionName { get; set; }

    public string Data { get; set; }
}
