namespace Model;

/// <summary>
/// Holds only the top menu id; when unset it reads 0.
/// </summary>
public class AppTopViewModel
{
    /// <summary>
    /// 顶部菜单id
    /// </summary>
    public int MenuID { get; set; }
}
