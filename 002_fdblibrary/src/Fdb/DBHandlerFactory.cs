/*
 * Chooses the concrete Manager<T> for a DatabaseType and returns it as a DBHandler<T>, handing
 * over the connection string and, in one overload, a transaction. MySQL, SQLite, SQL Server and
 * Oracle each get their own manager; OLEDB, ODBC and any other value fall through to a null
 * result, so callers have to check for null. GetHandler2 and the two-argument GetHandler run the
 * same switch.
 */
using System.Data.Common;
using Fdb.Model;
using Fdb.Mysql;
using Fdb.Oracle;
using Fdb.SqlServer;

namespace Fdb
{
	/// <summary>
	/// 生成特定类型数据库引擎或OLEDB引擎类型的工厂类。
	/// </summary>
	public class DBHandlerFactory
	{
		/// <summary>
		/// Private constructor: the class is used only through its static methods.
		/// </summary>
		private DBHandlerFactory()
		{
		}

		/// <summary>
        /// 构造特定类型的数据库引擎。
        /// </summary>
        public static  DBHandler<T> GetHandler2<T>(string connectionString, DatabaseType databaseType)
		{
			// Each case passes its own enum value on, so the manager's DatabaseType always equals
			// the requested one.
			switch (databaseType)
			{
                case DatabaseType.Mysql:
                    return new Mysql.Manager<T>(connectionString, DatabaseType.Mysql);
				case DatabaseType.SQLite:
					return new Sqlite.Manager<T>(connectionString, DatabaseType.SQLite);
                case DatabaseType.SqlServer:
                    return new Fdb.SqlServer.Manager<T>(connectionString, DatabaseType.SqlServer);
                case DatabaseType.Oracle:
					return new Oracle.Manager<T>(connectionString, DatabaseType.Oracle);
				case DatabaseType.OLEDB:
					break;
				default:
					break;
			}
			return null;
		}

        /// <summary>
        /// 构造特定类型的数据库引擎。
        /// </summary>
        public static DBHandler<T> GetHandler<T>(string connectionString, DatabaseType databaseType)
        {
            switch (databaseType)
            {
                case DatabaseType.Mysql:
                    return new Mysql.Manager<T>(connectionString, DatabaseType.Mysql);
                case DatabaseType.SQLite:
                    return new Sqlite.Manager<T>(connectionString, DatabaseType.SQLite);
                case DatabaseType.SqlServer:
                    return new Fdb.SqlServer.Manager<T>(connectionString, DatabaseType.SqlServer);
                case DatabaseType.Oracle:
                    return new Oracle.Manager<T>(connectionString, DatabaseType.Oracle);
                case DatabaseType.OLEDB:
                    break;
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// 构造特定类型的数据库引擎。
        /// </summary>
        public static DBHandler<T> GetHandler<T>(string connectionString, DatabaseType databaseType, DbTransaction dbTransaction)
        {
            // Only for SQL Server is connectionString a name looked up in the application's
            // connectionStrings configuration; an unknown name makes the indexer return null, and
            // reading ConnectionString then throws NullReferenceException.
            if (databaseType==DatabaseType.SqlServer )
            {
                connectionString = System.Configuration.ConfigurationManager.ConnectionStrings[connectionString].ConnectionString;
            }

            // The other providers take connectionString as given; each case uses the manager
            // constructor that also takes the transaction.
            switch (databaseType)
            {
                case DatabaseType.Mysql:
                    return new Mysql.Manager<T>(connectionString, DatabaseType.Mysql, dbTransaction);
                case DatabaseType.SQLite:
                    return new Sqlite.Manager<T>(connectionString, DatabaseType.SQLite, dbTransaction);
                case DatabaseType.SqlServer:
                    return new Fdb.SqlServer.Manager<T>(connectionString, DatabaseType.SqlServer, dbTransaction);
                case DatabaseType.Oracle:
                    return new Oracle.Manager<T>(connectionString, DatabaseType.Oracle, dbTransaction);
                case DatabaseType.ODBC:
                    break;
                case DatabaseType.OLEDB:
                    break;
                default:
                    break;
            }
            return null;
        }
    }
}
