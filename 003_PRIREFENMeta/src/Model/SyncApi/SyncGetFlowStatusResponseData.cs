/*
 * Numbers and dates are nullable, so NULL columns read as null instead of failing. The status code
 * and its text come as separate columns.
 */
namespace Model;

/// <summary>
/// 流程状态，属性名与视图查询的列别名一致
/// </summary>
public class SyncGetFlowStatusResponseData
{
    public string bizguid { get; set; }

    public int? status { get; set; }

    public string statustxt { get; set; }

    public string message { get; set; }

    public int? adduserid { get; set; }

    public DateTime? addtime { get; set; }

    public int? edituserid { get; set; }

    public DateTime? edittime { get; set; }
}
