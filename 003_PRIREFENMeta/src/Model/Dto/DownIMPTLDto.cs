/*
 * Request body carrying a single RPTID, held as a string.
 */
namespace Model;

public class DownIMPTLDto
{
    #region

    public string RPTID { get; set; }

    #endregion
}
