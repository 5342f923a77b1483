/*
 * List query for a FIELDID with ORDERBY, ORDERTYPE, PAGEINDEX, SHOWINBOX and KEYWORD, all held as
 * strings.
 */
namespace Model;

public class FetchDicListDto
{
    #region

    public string FIELDID { get; set; }

    public string ORDERBY { get; set; }

    public string ORDERTYPE { get; set; }

    public string PAGEINDEX { get; set; }

    public string SHOWINBOX { get; set; }

    public string KEYWORD { get; set; }

    #endregion
}
