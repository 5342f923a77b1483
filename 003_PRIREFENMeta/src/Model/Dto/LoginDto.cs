/*
 * Holds two strings, YHM and PWD, both null until set.
 */
namespace Model;

public class LoginDto
{
    #region

    public string YHM { get; set; }

    public string PWD { get; set; }

    #endregion
}
