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
        private readonly Logic<object> Object = new Logic<object>();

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
            Object.ConnectionString = connectionString;
            Object.DatabaseType = _DatabaseType;
        }

        /// <summary>
        /// 提取数据表基础操作逻辑
        /// </summary>
        /// <returns></returns>
        public Logic<object> FetchBaseDbLogic()
        {
            Object.DatabaseType = _DatabaseType;
            return Object;
        }

        /// <summary>
        /// 提取数据表操作逻辑
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public Logic<T> FetchDbLogic<T>()
        {
            Logic<T> Logic = new Logic<T>();
            Logic.ConnectionString = Object.ConnectionString;
            Logic.DatabaseType = _DatabaseType;
            return Logic;
        }
    }
}
