/*
 * Request body carrying a single ID, held as a string.
 */
namespace Model;

public class FetchTableDto
{
    #region

    public string ID { get; set; }

    #endregion
}
