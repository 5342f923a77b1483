/*
 * Tab entry holding an ID, display name and sort position.
 */
namespace Model;

/// <summary>
/// 标签页
/// </summary>
public class Tabpage
{
    public int ID { get; set; }

    public string NAME { get; set; }

    public int SORT { get; set; }
}
