namespace Model;

/// <summary>
/// Carries two table ids, PID and FROM_TBLID, plus element ids, all as nullable strings.
/// </summary>
public class FetchFieldListDto
{
    #region

    public string ORDERBY { get; set; }

    public string ORDERTYPE { get; set; }

    public string PAGEINDEX { get; set; }

    public string SHOWINBOX { get; set; }

    /// <summary>
    /// 元素id
    /// </summary>
    public string ELEM_ID { get; set; }

    /// <summary>
    /// 父元素id
    /// </summary>
    public string P_ELEM_ID { get; set; }

    /// <summary>
    /// 表id
    /// </summary>
    public string PID { get; set; }

    /// <summary>
    /// 应用id
    /// </summary>
    public string RPTID { get; set; }
    public string KEYWORD { get; set; }

    /// <summary>
    /// 表头选来自哪张表
    /// </summary>
    public string FROM_TBLID { get; set; }


    #endregion
}
