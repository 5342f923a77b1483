using System.Collections;

namespace Fdb.Model
{
    /// <summary>
    /// 以字段名（参数名）为键的哈希表
    /// </summary>
    public class NHashtable : Hashtable
    {
    }
}
