using Fdb.Model;

namespace Model;

/// <summary>
/// 报表
/// </summary>
public class Rpt_report
{
    /// <summary>
    /// 是否为空:N   数据类型:NUMBER  编号
    /// </summary>
    [DbKey] public long ID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  名称
    /// </summary>
    public string NAME { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  编码
    /// </summary>
    public string CODE { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  类型
    /// </summary>
    public int? TYPE { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  数据表ID
    /// </summary>
    public int? TABLEID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  数据源字段ID集合
    /// </summary>
    public string DSFIELDIDS { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  分组条件字段ID
    /// </summary>
    public int? GROUPWHEREFIELDID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  父分组条件字段ID
    /// </summary>
    public int? FGROUPWHEREFIELDID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  排序号
    /// </summary>
    public int? SORT { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  备注
    /// </summary>
    public string NOTE { get; set; }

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

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  GUID
    /// </summary>
    public string GUID { get; set; }
}
