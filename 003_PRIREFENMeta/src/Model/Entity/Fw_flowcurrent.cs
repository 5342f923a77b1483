using Fdb.Model;

namespace Model;

/// <summary>
/// 流程当前状态
/// </summary>
public class Fw_flowcurrent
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
    /// 是否为空:Y   数据类型:NUMBER  流程节点ID
    /// </summary>
    public int? FLOWNODEID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  业务ID
    /// </summary>
    public int? BIZID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  业务GUID
    /// </summary>
    public string BIZGUID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  业务状态
    /// </summary>
    public int? BIZSTATUS { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  下一节点序号
    /// </summary>
    public int? NEXTSN { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  最近节点意见
    /// </summary>
    public string LATESTNODEMSG { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  提交人编号
    /// </summary>
    public int? ADDUSERID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:DATE  创建时间
    /// </summary>
    public DateTime? ADDTIME { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  编辑人编号
    /// </summary>
    public int? EDITUSERID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:DATE  修改时间
    /// </summary>
    public DateTime? EDITTIME { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  GUID
    /// </summary>
    public string GUID { get; set; }
}
