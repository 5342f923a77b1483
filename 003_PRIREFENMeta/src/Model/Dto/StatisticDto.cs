/*
 * Holds three strings, RPTID, PREVIEW and EXPORT, all null until set.
 */
namespace Model;

public class StatisticDto
{
    #region

    public string RPTID { get; set; }

    public string PREVIEW { get; set; }

    public string EXPORT { get; set; }

    #endregion
}
