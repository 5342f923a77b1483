/*
 * Request body whose single ID is an int, unlike most sibling DTOs.
 */
namespace Model;

public class DelResourceDto
{
    #region

    public int ID { get; set; }

    #endregion
}
