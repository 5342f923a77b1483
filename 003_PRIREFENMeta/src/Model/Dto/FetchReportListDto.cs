/*
 * List query with ORDERBY, ORDERTYPE, PAGEINDEX, SHOWINBOX and KEYWORD, plus RPTID, APPID and PID,
 * all held as strings.
 */
namespace Model;

public class FetchReportListDto
{
    #region

    public string ORDERBY { get; set; }

    public string ORDERTYPE { get; set; }

    public string PAGEINDEX { get; set; }

    public string SHOWINBOX { get; set; }

    public string KEYWORD { get; set; }

    public string RPTID { get; set; }
    public string APPID { get; set; }
    public string PID { get; set; }

    #endregion
}
