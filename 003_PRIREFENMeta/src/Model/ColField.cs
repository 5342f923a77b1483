namespace Model;

/// <summary>
/// KEYS is not created here, so it stays null until assigned.
/// </summary>
public class ColField
{
    public int FIELDID { get; set; }
    public string FIELDCODE { get; set; }
    public string FIELDNAME { get; set; }

    /// <summary>
    /// 合计
    /// </summary>
    public string EXP { get; set; }

    /// <summary>
    /// 合计对象，手工 JObject
    /// </summary>
    public List<Key> KEYS { get; set; }

    public int SORT { get; set; }
}
