/*
 * Holds two lower-case strings, issmall and affixguid, both null until set.
 */
namespace Model;

public class UploadDto
{
    #region

    public string issmall { get; set; }

    public string affixguid { get; set; }

    #endregion
}
