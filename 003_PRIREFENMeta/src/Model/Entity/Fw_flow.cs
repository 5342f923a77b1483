using Fdb.Model;

namespace Model;

/// <summary>
/// ID is a non-null long marked DbKey, while REPORTID, SORT, USERID and both dates are nullable, so
/// a missing database value reads as null rather than 0 or a default date.
/// </summary>
public class Fw_flow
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
    /// 是否为空:Y   数据类型:NUMBER  应用ID
    /// </summary>
    public int? REPORTID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  排序号
    /// </summary>
    public int? SORT { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  备注
    /// </summary>
    public string NOTE { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:DATE  创建时间
    /// </summary>
    public DateTime? ADDTIME { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:DATE  修改时间
    /// </summary>
    public DateTime? EDITTIME { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  编辑人编号
    /// </summary>
    public int? USERID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  GUID
    /// </summary>
    public string GUID { get; set; }
}
