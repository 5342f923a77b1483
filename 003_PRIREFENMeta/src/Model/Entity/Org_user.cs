using Fdb.Model;

namespace Model;

/// <summary>
/// 用户
/// </summary>
public class Org_user
{
    /// <summary>
    /// 是否为空:N   数据类型:NUMBER  编号
    /// </summary>
    [DbKey] public long ID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  登录名
    /// </summary>
    public string LOGINNAME { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  昵称
    /// </summary>
    public string CNNAME { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  密码
    /// </summary>
    public string PASSWORD { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  邮箱
    /// </summary>
    public string EMAIL { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  电话
    /// </summary>
    public string PHONE { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  部门ID
    /// </summary>
    public int? DEPARTID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  部门GUID
    /// </summary>
    public string DEPARTGUID { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:NUMBER  是否管理员
    /// </summary>
    public int? ISADMIN { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:VARCHAR  角色ID集合
    /// </summary>
    public string ROLEIDS { get; set; }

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
    /// 是否为空:Y   数据类型:VARCHAR  令牌
    /// </summary>
    public string TOKEN { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:DATE  最近登录时间
    /// </summary>
    public DateTime? LASTLOGINTIME { get; set; }

    /// <summary>
    /// 是否为空:Y   数据类型:DATE  上次登录时间
    /// </summary>
    public DateTime? BEFORELOGINTIME { get; set; }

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
