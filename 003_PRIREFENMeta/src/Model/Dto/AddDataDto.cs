/*
 * Request body carrying ID, RPTID and THREENAVID, all as strings.
 */
namespace Model;

public class AddDataDto
{
    #region

    public string ID { get; set; }

    public string RPTID { get; set; }

    public string THREENAVID { get; set; }

    #endregion
}
