/*
 * Request body for adding a table under APPID; APPID and SORT are strings, not numbers.
 */
namespace Model;

public class AddTableDto
{
    #region

    public string ID { get; set; }

    public string NAME { get; set; }

    public string APPID { get; set; }

    public string SORT { get; set; }

    public string NOTE { get; set; }

    #endregion
}
