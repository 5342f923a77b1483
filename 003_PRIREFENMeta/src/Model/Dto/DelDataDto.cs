/*
 * Request body carrying ID, RPTID and THREENAVID as strings, same shape as AddDataDto.
 */
namespace Model;

public class DelDataDto
{
    #region

    public string ID { get; set; }

    public string RPTID { get; set; }

    public string THREENAVID { get; set; }

    #endregion
}
