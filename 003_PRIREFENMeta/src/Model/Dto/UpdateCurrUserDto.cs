/*
 * Holds three strings, ZWM, EMAIL and MOBILE, all null until set.
 */
namespace Model;

public class UpdateCurrUserDto
{
    #region

    public string ZWM { get; set; }

    public string EMAIL { get; set; }

    public string MOBILE { get; set; }

    #endregion
}
