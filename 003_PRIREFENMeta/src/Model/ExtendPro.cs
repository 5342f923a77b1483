namespace Model;

/// <summary>
/// 业务扩展
/// </summary>
public class ExtendPro
{
    /// <summary>
    /// 主键
    /// </summary>
    public int ID { get; set; }

    /// <summary>
    /// 业务扩展名称
    /// </summary>
    public string NAME { get; set; }

    /// <summary>
    /// 触发时机
    /// </summary>
    public int TRIGGER { get; set; }
}
