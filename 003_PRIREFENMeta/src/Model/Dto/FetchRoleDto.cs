/*
 * Request body carrying an ID and an APPID, both as strings.
 */
namespace Model;

public class FetchRoleDto
{
    #region

    public string ID { get; set; }

    public string APPID { get; set; }
    #endregion
}
