/*
 * Wraps an Org_role with a list of fTreeNode and a Res string.
 */
namespace Model;

/// <summary>
/// 角色（含资源树）
/// </summary>
public class Org_role_ex
{
    public Org_role Org_role { get; set; }

    public List<fTreeNode> ResourceTree { get; set; }

    public string Res { get; set; }
}
