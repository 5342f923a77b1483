namespace Model;

/// <summary>
/// 业务插件
/// </summary>
public class ExtendPlugin
{
    /// <summary>
    /// 主键
    /// </summary>
    public int ID { get; set; }

    /// <summary>
    /// 业务插件名称
    /// </summary>
    public string NAME { get; set; }

    /// <summary>
    /// 插件dll名称
    /// </summary>
    public string DLLNAME { get; set; }

    /// <summary>
    /// 触发时机
    /// </summary>
    public int TRIGGER { get; set; }
}
