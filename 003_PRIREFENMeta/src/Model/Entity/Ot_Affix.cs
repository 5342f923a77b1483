using Fdb.Model;

namespace Model;

/// <summary>
/// 附件
/// </summary>
public class Ot_Affix
{
    /// <summary>
    /// 是否为空:N   数据类型:NUMBER  编号
    /// </summary>
    [DbKey] public long ID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  GUID
    /// </summary>
    public string GUID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  附件组GUID
    /// </summary>
    public string AFFIXGUID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  存储文件名
    /// </summary>
    public string CURNAME { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  原文件名
    /// </summary>
    public string ORINAME { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  缩略图文件名
    /// </summary>
    public string THUNAME { get; set; }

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
