/*
 * User sync request with a GUID, DeptGUID and contact details; Status is an int that defaults to
 * 0.
 */
namespace Model;

public class SyncAddOrUpdateUserRequest
{
    public string GUID { get; set; }

    public string DeptGUID { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    public string Email { get; set; }

    public string Phone { get; set; }

    public int Status { get; set; }
}
