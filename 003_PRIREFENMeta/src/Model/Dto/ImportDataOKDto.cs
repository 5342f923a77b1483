/*
 * Holds three strings, RPTID, THREENAVID and FILEGUID, all null until set.
 */
namespace Model;

public class ImportDataOKDto
{
    #region

    public string RPTID { get; set; }

    public string THREENAVID { get; set; }

    public string FILEGUID { get; set; }

    #endregion
}
