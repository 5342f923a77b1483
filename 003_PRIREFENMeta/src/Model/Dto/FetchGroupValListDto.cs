/*
 * Request body carrying a single FIELDID, held as a string.
 */
namespace Model;

public class FetchGroupValListDto
{
    #region

    public string FIELDID { get; set; }

    #endregion
}
