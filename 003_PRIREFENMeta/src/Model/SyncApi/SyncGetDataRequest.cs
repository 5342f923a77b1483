/*
 * RptCode plus Ver and PageIndex, which both default to 0.
 */
namespace Model;

public class SyncGetDataRequest
{
    public string RptCode { get; set; }

    public int Ver { get; set; }

    public int PageIndex { get; set; }
}
