namespace Model;

/// <summary>
/// TYPE is a string; nothing here limits it to valid axis values.
/// </summary>
public class FetchKeyListDto
{
    /// <summary>
    /// 应用ID
    /// </summary>
    public string RPTID { get; set; }

    /// <summary>
    /// 轴方位
    /// </summary>
    public string TYPE { get; set; }
}
