/*
 * Asks about RptCode and GUID at version Ver, which defaults to 0.
 */
namespace Model;

public class SyncGetFlowStatusRequest
{
    public string RptCode { get; set; }

    public string GUID { get; set; }

    public int Ver { get; set; }
}
