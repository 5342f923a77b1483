using Fdb.Model;

namespace Model;

/// <summary>
/// 角色资源
/// </summary>
public class Org_role_resource
{
    /// <summary>
    /// 是否为空:N   数据类型:NUMBER  编号
    /// </summary>
    [DbKey] public long ID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  角色ID
    /// </summary>
    public int? ROLEID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  资源ID
    /// </summary>
    public int? RESOURCEID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  编辑人编号
    /// </summary>
    public int? USERID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:DATE  创建时间
    /// </summary>
    public DateTime? ADDTIME { get; set; }
}
