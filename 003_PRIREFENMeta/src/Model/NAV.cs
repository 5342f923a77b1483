/*
 * Navigation entry with Org_resource-like menu fields plus URL; PID and TYPE are non-nullable
 * ints, defaulting to 0.
 */
namespace Model;

/// <summary>
/// 应用导航
/// </summary>
public class NAV
{
    public int ID { get; set; }

    public int PID { get; set; }

    public string NAME { get; set; }

    public string ICON { get; set; }

    public int TYPE { get; set; }

    public string TEMPLATENAME { get; set; }

    public string FUNNAME { get; set; }

    public string URL { get; set; }
}
