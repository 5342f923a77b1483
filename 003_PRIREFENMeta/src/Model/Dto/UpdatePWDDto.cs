/*
 * Holds three password strings; this type never checks that they match.
 */
namespace Model;

public class UpdatePWDDto
{
    #region

    public string OLDPWD { get; set; }

    public string NEWPWD1 { get; set; }

    public string NEWPWD2 { get; set; }

    #endregion
}
