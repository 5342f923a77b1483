/*
 * List query with ORDERBY, ORDERTYPE, PAGEINDEX, SHOWINBOX and KEYWORD, all held as strings.
 */
namespace Model;

public class FetchDictypeListDto
{
    #region

    public string ORDERBY { get; set; }

    public string ORDERTYPE { get; set; }

    public string PAGEINDEX { get; set; }

    public string SHOWINBOX { get; set; }

    public string KEYWORD { get; set; }

    #endregion
}
