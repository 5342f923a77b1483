/*
 * Column description. The SQL Server engine fills names, FieldTypeName and IsPrimaryKey, leaving
 * FieldType, FieldLength and FieldScale at 0.
 */
namespace Fdb.Model
{
    /// <summary>
    /// 字段信息，FieldType：1整数 2数字 3文本 4日期
    /// </summary>
    public class FieldClass
    {
        public string TableName { get; set; }

        public string FieldName { get; set; }

        public string FieldCNName { get; set; }

        public string FieldTypeName { get; set; }

        public int FieldType { get; set; }

        public int FieldLength { get; set; }

        public int FieldScale { get; set; }

        public bool IsPrimaryKey { get; set; }
    }
}
