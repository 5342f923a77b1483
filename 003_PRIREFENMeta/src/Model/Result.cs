/*
 * Response envelope that controllers can fill as needed: a success flag, error and message text,
 * three spare strings, four untyped objects, and Total and PageSize for paging. Result<T> adds a
 * typed Data list, a Key list and an ArrayList Model, which is the shape
 * Common.DataTableToArrayList returns.
 */
using System.Collections;

namespace Model;

/// <summary>
/// 接口返回结果
/// </summary>
public class Result
{
    public bool Success { get; set; }

    public string ErrorString { get; set; }

    public string MSG { get; set; }

    public string Reserve { get; set; }

    public string Reserve2 { get; set; }

    public string Reserve3 { get; set; }

    public object Obj { get; set; }

    public object Obj2 { get; set; }

    public object Obj3 { get; set; }

    public object Obj4 { get; set; }

    public int Total { get; set; }

    public int PageSize { get; set; }
}

/// <summary>
/// 带数据集合的接口返回结果
/// </summary>
public class Result<T> : Result
{
    public List<T> Data { get; set; }

    public List<Key> KeyList { get; set; }

    public ArrayList Model { get; set; }
}
