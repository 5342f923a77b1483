/*
 * Request body for adding a role, with RES and DATASCOPETYPE carried as strings.
 */
namespace Model;

public class AddRoleDto
{
    #region

    public string ID { get; set; }

    public string NAME { get; set; }

    public string NOTE { get; set; }

    public string RES { get; set; }

    public string DATASCOPETYPE { get; set; }

    #endregion
}
