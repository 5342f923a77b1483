/*
 * Database engines that can be selected; names parse case-insensitively in Logic.
 */
namespace Fdb.Model
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum DatabaseType
    {
        Mysql,
        SQLite,
        SqlServer,
        Oracle,
        OLEDB,
        ODBC
    }
}
