/*
 * Holds one connection string and a database type, and hands out Logic objects set up with them.
 * The connection string lives only on the shared _BaseLogic. FetchBaseDbLogic returns that same
 * instance, while FetchDbLogic<T> builds a new Logic<T> on each call from its connection string
 * and the current _DatabaseType.
 */
using System;
using Fdb.Model;

namespace Fdb
{
    /// <summary>
    /// db context基类，包含了系统数据操作的所有方法，Logic<object>对象中的属性就是系统数据表的实体对象<para />
    /// 即操作系统数据表需要的各种属性和方法已经在系统内部实现，可直接使用<para />
    /// 建议直接调用Logic<object>对象中的方法来操作全局数据
    /// </summary>
    public class BaseDbContext
    {
        private readonly Logic<object> _BaseLogic = new Logic<object>();

        /// <summary>
        /// 数据表类型
        /// </summary>
        public DatabaseType _DatabaseType = DatabaseType.Mysql;

        /// <summary>
        /// 默认构造方法
        /// </summary>
        public BaseDbContext()
        {

        }

        /// <summary>
        /// 数据库上下文构造方法
        /// </summary>
        /// <param name="connectionString">数据库连接字符串</param>
        public BaseDbContext(string connectionString)
        {
            _BaseLogic.ConnectionString = connectionString;
            // Field initializers run before this body, so the type copied here is always Mysql; a
            // later change to _DatabaseType reaches _BaseLogic only through FetchBaseDbLogic.
            _BaseLogic.DatabaseType = _DatabaseType;
        }

        /// <summary>
        /// 提取数据表基础操作逻辑
        /// </summary>
        /// <returns></returns>
        public Logic<object> FetchBaseDbLogic()
        {
            _BaseLogic.DatabaseType = _DatabaseType;
            return _BaseLogic;
        }

        /// <summary>
        /// 提取数据表操作逻辑
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public Logic<T> FetchDbLogic<T>()
        {
            Logic<T> logic = new Logic<T>();
            logic.ConnectionString = _BaseLogic.ConnectionString;
            logic.DatabaseType = _DatabaseType;
            return logic;
        }
    }
}
