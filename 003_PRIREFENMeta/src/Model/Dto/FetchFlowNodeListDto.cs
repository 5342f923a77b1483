/*
 * List query with ORDERBY, ORDERTYPE and PAGEINDEX plus a PID string.
 */
namespace Model;

public class FetchFlowNodeListDto
{
    #region

    public string ORDERBY { get; set; }

    public string ORDERTYPE { get; set; }

    public string PAGEINDEX { get; set; }

    public string PID { get; set; }

    #endregion
}
