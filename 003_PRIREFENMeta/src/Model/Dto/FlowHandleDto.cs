/*
 * Request body with RPTID, ONEKEY_AUDIT, ID, STATUS, OPINION and AFFIXGUID, each held as a string.
 */
namespace Model;

public class FlowHandleDto
{
    #region

    public string RPTID { get; set; }
    public string ONEKEY_AUDIT { get; set; }

    public string ID { get; set; }

    public string STATUS { get; set; }

    public string OPINION { get; set; }

    public string AFFIXGUID { get; set; }

    #endregion
}
