/*
 * Request body carrying an RPTID and an ID, both as strings.
 */
namespace Model;

public class FetchFlowChartDSDto
{
    #region

    public string RPTID { get; set; }

    public string ID { get; set; }

    #endregion
}
