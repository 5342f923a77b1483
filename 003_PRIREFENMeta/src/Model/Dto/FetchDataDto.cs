/*
 * Request body with ID, RPTID and THREENAVID plus an FRPTID and FID pair, all strings.
 */
namespace Model;

public class FetchDataDto
{
    #region

    public string ID { get; set; }

    public string RPTID { get; set; }

    public string THREENAVID { get; set; }

    public string FRPTID { get; set; }

    public string FID { get; set; }

    #endregion
}
