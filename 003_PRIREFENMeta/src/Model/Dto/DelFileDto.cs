/*
 * Request body carrying a single file GUID as a string.
 */
namespace Model;

public class DelFileDto
{
    #region

    public string GUID { get; set; }

    #endregion
}
