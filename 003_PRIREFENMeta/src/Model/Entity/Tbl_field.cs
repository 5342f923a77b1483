using Fdb.Model;

namespace Model;

/// <summary>
/// 字段
/// </summary>
public class Tbl_field
{
    /// <summary>
    /// 是否为空:N   数据类型:NUMBER  编号
    /// </summary>
    [DbKey] public long ID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  数据表ID
    /// </summary>
    public int? TABLEID { get; set; }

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
    /// 是否为空:Y   数据类型:NUMBER  长度
    /// </summary>
    public int? LENGTH { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  小数位
    /// </summary>
    public int? DECIMALS { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  必填
    /// </summary>
    public int? REQUIRED { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  字典类型ID
    /// </summary>
    public int? DICTYPEID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  外键表ID
    /// </summary>
    public int? FTABLEID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  组织键
    /// </summary>
    public int? ORGKEY { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  是否数据名称
    /// </summary>
    public int? ISDATANAME { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  是否数据编码
    /// </summary>
    public int? ISDATACODE { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  排序号
    /// </summary>
    public int? SORT { get; set; }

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
