/*
 * Request body for adding a flow tied to an RPTID; every value, SORT included, is a string.
 */
namespace Model;

public class AddFlowDto
{
    #region

    public string ID { get; set; }

    public string NAME { get; set; }

    public string CODE { get; set; }

    public string RPTID { get; set; }

    public string SORT { get; set; }

    public string NOTE { get; set; }

    #endregion
}
