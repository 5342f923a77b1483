/*
 * Request body carrying a single NAME, held as a string.
 */
namespace Model;

public class FetchDepartTreeDto
{
    #region

    public string NAME { get; set; }

    #endregion
}
