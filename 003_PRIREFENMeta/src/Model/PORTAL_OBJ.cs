namespace Model;

/// <summary>
/// 门户对象
/// </summary>
public class PORTAL_OBJ
{
    public List<Org_resource> Org_Resource_App_List { get; set; }
}
