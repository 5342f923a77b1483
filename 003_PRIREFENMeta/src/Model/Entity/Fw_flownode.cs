using Fdb.Model;

namespace Model;

/// <summary>
/// 流程节点
/// </summary>
public class Fw_flownode
{
    /// <summary>
    /// 是否为空:N   数据类型:NUMBER  编号
    /// </summary>
    [DbKey] public long ID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  流程ID
    /// </summary>
    public int? FLOWID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  名称
    /// </summary>
    public string NAME { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  序号
    /// </summary>
    public int? SN { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  角色ID集合
    /// </summary>
    public string ROLEIDS { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  通过文字
    /// </summary>
    public string OK_TEXT { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  退回文字
    /// </summary>
    public string RE_TEXT { get; set; }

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
