/*
 * Request body carrying a single RPTID, held as a string.
 */
namespace Model;

public class FetchColFieldListDto
{
    #region

    public string RPTID { get; set; }

    #endregion
}
