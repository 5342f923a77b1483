using Fdb.Model;

namespace Model;

/// <summary>
/// 建议
/// </summary>
public class Suggestion
{
    /// <summary>
    /// 是否为空:N   数据类型:NUMBER  编号
    /// </summary>
    [DbKey] public long ID { get; set; }
}
