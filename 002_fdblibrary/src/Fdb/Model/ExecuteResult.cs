/*
 * Outcome of a write; ResultString starts as an empty string, never null.
 */
namespace Fdb.Model
{
    /// <summary>
    /// 数据库操作结果，新增时ID为新记录的主键值
    /// </summary>
    public class ExecuteResult
    {
        public bool Success { get; set; }

        public string ResultString { get; set; } = string.Empty;

        public int ID { get; set; }
    }
}
