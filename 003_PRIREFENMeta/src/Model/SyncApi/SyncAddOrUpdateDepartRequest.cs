/*
 * Department sync request; Status is an int that defaults to 0 when absent.
 */
namespace Model;

public class SyncAddOrUpdateDepartRequest
{
    public string DeptGUID { get; set; }

    public string PDeptGUID { get; set; }

    public string DeptName { get; set; }

    public string DeptCode { get; set; }

    public int Status { get; set; }
}
