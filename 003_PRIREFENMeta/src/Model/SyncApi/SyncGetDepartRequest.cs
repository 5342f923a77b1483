/*
 * Declares no members, so an instance carries no data.
 */
namespace Model;

public class SyncGetDepartRequest
{

}
