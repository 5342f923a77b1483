using Fdb.Model;

namespace Model;

/// <summary>
/// 报表要素
/// </summary>
public class Rpt_reportelement
{
    /// <summary>
    /// 是否为空:N   数据类型:NUMBER  编号
    /// </summary>
    [DbKey] public long ID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  结构ID
    /// </summary>
    public int? STRUCTUREID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  要素名称
    /// </summary>
    public string ELEMENTNAME { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  要素值
    /// </summary>
    public string ELEMENTVALUE { get; set; }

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
