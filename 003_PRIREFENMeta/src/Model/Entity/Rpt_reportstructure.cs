using Fdb.Model;

namespace Model;

/// <summary>
/// 报表结构
/// </summary>
public class Rpt_reportstructure
{
    /// <summary>
    /// 是否为空:N   数据类型:NUMBER  编号
    /// </summary>
    [DbKey] public long ID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  报表ID
    /// </summary>
    public int? REPORTID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  上级结构ID
    /// </summary>
    public int? PID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  结构类型
    /// </summary>
    public int? TYPE { get; set; }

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
