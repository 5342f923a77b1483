/*
 * Connection details, with DatabaseType kept as a name string rather than the DatabaseType enum.
 */
namespace Fdb.Model
{
    /// <summary>
    /// 数据库连接信息，DatabaseType：mysql、access、sqlite、sqlserver、oracle
    /// </summary>
    public class DbInfo
    {
        public string DatabaseType { get; set; }

        public string DatabaseName { get; set; }

        public string IP { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
