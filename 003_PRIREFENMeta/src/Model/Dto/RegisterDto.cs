/*
 * Holds five strings, including PWD and PWD2; this type never compares them.
 */
namespace Model;

public class RegisterDto
{
    #region

    public string YHM { get; set; }

    public string NC { get; set; }

    public string PWD { get; set; }

    public string PWD2 { get; set; }

    public string EMAIL { get; set; }

    #endregion
}
