/*
 * Generic node or option record that Result<T>.KeyList carries. The string members start as null,
 * and Reserve1 and Reserve3 start as 0.
 */
namespace Model;

/// <summary>
/// 键值对象：Type为#分隔的类型串，Reserve1为结构ID，Reserve2为条件片段，Reserve3为分支号
/// </summary>
public class Key
{
    public string Name { get; set; }

    public string Code { get; set; }

    public string PCode { get; set; }

    public string Type { get; set; }

    public int Reserve1 { get; set; }

    public string Reserve2 { get; set; }

    public int Reserve3 { get; set; }
}
