/*
 * List query with PAGEINDEX, KEYWORD, ORDERBY and ORDERTYPE, an FRPTID and FID pair, RPTID,
 * TABLEID, THREENAVID, SHOWINBOX and EXPORT, each a string the caller must parse.
 */
namespace Model;

public class FetchDataListDto
{
    #region

    public string PAGEINDEX { get; set; }

    public string FRPTID { get; set; }

    public string FID { get; set; }

    public string RPTID { get; set; }

    public string TABLEID { get; set; }

    public string THREENAVID { get; set; }

    public string SHOWINBOX { get; set; }

    public string KEYWORD { get; set; }

    public string ORDERBY { get; set; }

    public string ORDERTYPE { get; set; }

    public string EXPORT { get; set; }

    #endregion
}
