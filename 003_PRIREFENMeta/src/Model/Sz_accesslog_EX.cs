/*
 * Access log row plus PAGENAME. The constructor copies each public Sz_accesslog property by
 * reflection.
 */
namespace Model;

/// <summary>
/// 访问日志（含页面名称）
/// </summary>
public class Sz_accesslog_EX : Sz_accesslog
{
    public Sz_accesslog_EX(Sz_accesslog source)
    {
        foreach (var p in typeof(Sz_accesslog).GetProperties())
        {
            p.SetValue(this, p.GetValue(source));
        }
    }

    public string PAGENAME { get; set; }
}
