using Fdb.Model;

namespace Model;

/// <summary>
/// 同步应用
/// </summary>
public class Sz_syncapp
{
    /// <summary>
    /// 是否为空:N   数据类型:NUMBER  编号
    /// </summary>
    [DbKey] public long ID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  第三方名称
    /// </summary>
    public string THIRDNAME { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  应用名称
    /// </summary>
    public string APPNAME { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  应用ID
    /// </summary>
    public string APPID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  应用密钥
    /// </summary>
    public string APPSECRET { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  状态
    /// </summary>
    public int? STATUS { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  编辑人编号
    /// </summary>
    public int? USERID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:DATE  创建时间
    /// </summary>
    public DateTime? ADDTIME { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:DATE  修改时间
    /// </summary>
    public DateTime? EDITTIME { get; set; }
}
