/*
 * List query with ORDERBY, ORDERTYPE, PAGEINDEX, APPID, SHOWINBOX, KEYWORD, ELEM_ID and RPT_ID;
 * RPT_ID carries an underscore, unlike RPTID in sibling DTOs.
 */
namespace Model;

public class FetchTableListDto
{
    #region

    public string ORDERBY { get; set; }

    public string ORDERTYPE { get; set; }

    public string PAGEINDEX { get; set; }

    public string APPID { get; set; }

    public string SHOWINBOX { get; set; }

    public string KEYWORD { get; set; }

    /// <summary>
    /// 元素ID
    /// </summary>
    public string ELEM_ID { get; set; }

    /// <summary>
    /// 应用ID
    /// </summary>
    public string RPT_ID { get; set; }

    #endregion
}
