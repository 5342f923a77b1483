/*
 * Request body carrying a single APPID, held as a string.
 */
namespace Model;

public class FetchPortalOBJAppDto
{
    #region

    public string APPID { get; set; }

    #endregion
}
