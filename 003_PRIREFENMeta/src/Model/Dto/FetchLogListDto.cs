/*
 * Log list query with PAGEINDEX, MODULE, KEYWORD, ORDERBY, ORDERTYPE and a DATE kept as a string
 * rather than a DateTime.
 */
namespace Model;

public class FetchLogListDto
{
    #region

    public string PAGEINDEX { get; set; }

    public string MODULE { get; set; }

    public string KEYWORD { get; set; }

    public string DATE { get; set; }

    public string ORDERBY { get; set; }

    public string ORDERTYPE { get; set; }

    #endregion
}
