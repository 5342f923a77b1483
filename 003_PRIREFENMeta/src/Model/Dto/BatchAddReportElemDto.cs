/*
 * Request body carrying an RPTID, a TYPE and one FIELDIDS string.
 */
namespace Model;

public class BatchAddReportElemDto
{
    #region

    public string RPTID { get; set; }
    
    public string TYPE { get; set; }

    public string FIELDIDS { get; set; }

    #endregion
}
