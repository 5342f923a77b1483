using Fdb.Model;

namespace Model;

/// <summary>
/// 访问日志
/// </summary>
public class Sz_accesslog
{
    /// <summary>
    /// 是否为空:N   数据类型:NUMBER  编号
    /// </summary>
    [DbKey] public long ID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  模块
    /// </summary>
    public int? MODULE { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  地址
    /// </summary>
    public string URL { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  IP
    /// </summary>
    public string IP { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  用户ID
    /// </summary>
    public int? USERID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:DATE  访问时间
    /// </summary>
    public DateTime? ADDTIME { get; set; }
}
