namespace Model;

/// <summary>
/// All three ids are ints, so an unset one reads 0, not null.
/// </summary>
public class AppNAVViewModel
{
    /// <summary>
    /// 应用id
    /// </summary>
    public int RPTID { get; set; }

    /// <summary>
    /// 一级菜单
    /// </summary>
    public int MenuID { get; set; }

    /// <summary>
    /// 二级菜单
    /// </summary>
    public int SubMenuID { get; set; }
}
