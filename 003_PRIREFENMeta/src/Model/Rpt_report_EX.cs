/*
 * Copy of a report with two extra display strings, which stay null after construction.
 */
namespace Model;

/// <summary>
/// 报表（含类型名称、数据表名称）
/// </summary>
public class Rpt_report_EX : Rpt_report
{
    /// <summary>
    /// Copies every public property that Rpt_report exposes by reflection, so newly added
    /// properties carry over without edits; source must not be null.
    /// </summary>
    public Rpt_report_EX(Rpt_report source)
    {
        foreach (var p in typeof(Rpt_report).GetProperties())
        {
            p.SetValue(this, p.GetValue(source));
        }
    }

    public string TYPE_TEXT { get; set; }

    public string TABLE_NAME { get; set; }
}
