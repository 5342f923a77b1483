using Fdb.Model;

namespace Model;

/// <summary>
/// 部门
/// </summary>
public class Org_depart
{
    /// <summary>
    /// 是否为空:N   数据类型:NUMBER  编号
    /// </summary>
    [DbKey] public long ID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  上级部门ID
    /// </summary>
    public int? PID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  上级部门GUID
    /// </summary>
    public string PGUID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  名称
    /// </summary>
    public string NAME { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  编码
    /// </summary>
    public string CODE { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  全称
    /// </summary>
    public string FULLNAME { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  排序号
    /// </summary>
    public int? SORT { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  备注
    /// </summary>
    public string NOTE { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  状态
    /// </summary>
    public int? STATUS { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  版本
    /// </summary>
    public int? VER { get; set; }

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
