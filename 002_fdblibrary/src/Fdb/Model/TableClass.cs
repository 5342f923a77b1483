/*
 * Table name and display name, which may be the same text.
 */
namespace Fdb.Model
{
    /// <summary>
    /// 数据表信息
    /// </summary>
    public class TableClass
    {
        public string TableName { get; set; }

        public string TableCNName { get; set; }
    }
}
