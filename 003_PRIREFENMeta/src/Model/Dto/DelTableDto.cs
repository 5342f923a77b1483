/*
 * Request body whose single ID is an int, unlike most sibling DTOs.
 */
namespace Model;

public class DelTableDto
{
    #region

    public int ID { get; set; }

    #endregion
}
