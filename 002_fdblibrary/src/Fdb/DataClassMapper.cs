/*
 * Generates C# source text from a live database schema. A constructor builds a connection string
 * from DbInfo, wraps it in a BaseDbContext and loads the table list through its base Logic,
 * keeping only the tables named in ContextTbls when that is given. CreateDbContextClass then emits
 * a context class with one Logic<T> field per table. CreateTableClass queries one table's columns
 * and emits an entity class with [DbKey] on its primary keys. Both generators capitalize the
 * TableName of entries in TableList in place, so generating code changes the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fdb.Model;

namespace Fdb
{
    /// <summary>
    /// 将sql语言生成c#代码
    /// </summary>
    public class DataClassMapper
    {
        /// <summary>
        /// db context基类，包含了系统数据操作的所有方法，Logic<object>对象中的属性就是系统数据表的实体对象<para />
        /// 即操作系统数据表需要的各种属性和方法已经在系统内部实现，可直接使用<para />
        /// 建议直接调用Logic<object>对象中的方法来操作全局数据
        /// </summary>
        public BaseDbContext BaseDbContext = new BaseDbContext();

        /// <summary>
        /// 数据库信息
        /// </summary>
        public DbInfo DbInfo = new DbInfo();

        /// <summary>
        /// 当前数据库包含的所有表集合
        /// </summary>
        public List<TableClass> TableList = new List<TableClass>();

        /// <summary>
        /// 指定的上下文中的表集合，逗号分隔
        /// </summary>
        public string ContextTbls = string.Empty;

        /// <summary>
        /// 使用指定数据库信息初始化实例
        /// </summary>
        /// <param name="dbInfo"></param>
        public DataClassMapper(DbInfo dbInfo)
        {
            // The new BaseDbContext keeps its default Mysql type; the real kind of database
            // reaches the schema query only as the dbInfo.DatabaseType string.
            this.BaseDbContext = new BaseDbContext(CreateConnString(dbInfo));
            this.DbInfo = dbInfo;
            // This replaces the empty list from the field initializer with whatever the query
            // returns, without any filtering.
            TableList = this.BaseDbContext.FetchBaseDbLogic().GetDbTableListByConnString(dbInfo.DatabaseName, dbInfo.DatabaseType);
        }

        /// <summary>
        /// 使用指定数据库信息初始化实例
        /// </summary>
        /// <param name="dbInfo"></param>
        /// <param name="contextTbls"></param>
        public DataClassMapper(DbInfo dbInfo, string contextTbls)
        {
            this.BaseDbContext = new BaseDbContext(CreateConnString(dbInfo));
            this.DbInfo = dbInfo;
            this.ContextTbls = contextTbls;
            List<TableClass> list = this.BaseDbContext.FetchBaseDbLogic().GetDbTableListByConnString(dbInfo.DatabaseName, dbInfo.DatabaseType);
            foreach (TableClass item in list)
            {                
                // Both sides are lowercased and wrapped in commas so that only whole names match.
                // With ContextTbls "user,order", the table "Order" is found as ",order," while
                // "use" is not. A space after a comma, as in "user, order", stops the following
                // name from matching. An empty ContextTbls keeps every table.
                if (string.IsNullOrEmpty(this.ContextTbls) || ("," + this.ContextTbls.ToLower() + ",").IndexOf("," + item.TableName.ToLower() + ",") > -1)
                {
                    TableList.Add(item);
                }
            }
        }

        /// <summary>
        /// 根据给定的数据库信息生成数据库连接字符串
        /// </summary>
        /// <param name="dbInfo"></param>
        /// <returns></returns>
        public string CreateConnString(DbInfo dbInfo)
        {
            // The match is on exact lowercase names, and any other value returns an empty string.
            // For access and sqlite, DbInfo.IP is used as the Data Source value, and only the
            // MySQL string wraps its values in single quotes.
            switch (dbInfo.DatabaseType)
            {
                case "mysql":
                    return "Database='" + dbInfo.DatabaseName + "';Data Source='" + dbInfo.IP + "';User Id='" + dbInfo.UserName + "';Password='" + dbInfo.Password + "';charset='utf8';pooling=true;";
                case "access":
                    return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dbInfo.IP;
                case "sqlite":
                    return "Data Source=" + dbInfo.IP + ";";
                case "sqlserver":
                    return "Data Source=" + dbInfo.IP + ";Initial Catalog=" + dbInfo.DatabaseName + ";Persist Security Info=True;User ID=" + dbInfo.UserName + ";Password=" + dbInfo.Password;
                case "oracle":
                    return "Data Source=" + dbInfo.IP + ";User Id=" + dbInfo.UserName + ";Password=" + dbInfo.Password + ";";
            }
            return string.Empty;
        }

        /// <summary>
        /// 创建数据库上下文类
        /// </summary>
        /// <returns></returns>
        public string CreateDbContextClass()
        {
            string databaseType = "";
            // These names become DatabaseType member names in the generated constructor, so they
            // must match that enum's members exactly.
            switch (DbInfo.DatabaseType)
            {
                case "mysql":
                    {
                        databaseType = "Mysql";
                        break;
                    }
                case "access":
                    {
                        databaseType = "OLEDB";
                        break;
                    }
                case "sqlite":
                    {
                        databaseType = "SQLite";
                        break;
                    }
                case "sqlserver":
                    {
                        databaseType = "SqlServer";
                        break;
                    }
                case "oracle":
                    {
                        databaseType = "Oracle";
                        break;
                    }
            }
            string str = string.Empty;
            str += "using System;\r\n";
            str += "using System.Collections.Generic;\r\n";
            str += "using System.Linq;\r\n";
            str += "using System.Text;\r\n";
            str += "using Fdb;\r\n";
            str += "using Fdb.Model;\r\n";
            str += "\r\n";
            str += "namespace Model\r\n";
            str += "{\r\n";
            // The class name is the database name with its first letter raised, plus "_DbContext",
            // so database "shop" gives Shop_DbContext; the same expression is repeated for both
            // constructors.
            str += "    public class " + Common.FirstLetterUpper(DbInfo.DatabaseName) + "_DbContext : BaseDbContext\r\n";
            str += "    {\r\n";
            foreach (TableClass item in TableList)
            {
                // The ContextTbls filter is applied again here, so it also holds for a mapper made
                // with the one-argument constructor if ContextTbls is set afterwards.
                if (string.IsNullOrEmpty(ContextTbls) || ("," + ContextTbls.ToLower() + ",").IndexOf("," + item.TableName.ToLower() + ",") > -1)
                {
                    // Capitalizing writes back into the TableList entry, so the two loops below
                    // already see the capitalized names; the filter still matches because it
                    // lowercases both sides.
                    item.TableName = Common.FirstLetterUpper(item.TableName);
                    str += "        /// <summary>\r\n";
                    str += "        /// " + item.TableCNName + "逻辑对象\r\n";
                    str += "        /// </summary>\r\n";
                    str += "        public readonly Logic<" + item.TableName + "> " + item.TableName + " = new Logic<" + item.TableName + ">();\r\n";
                }
            }
            str += "        \r\n";
            str += "        /// <summary>\r\n";
            str += "        /// 默认构造方法\r\n";
            str += "        /// </summary>\r\n";
            str += "        public " + Common.FirstLetterUpper(DbInfo.DatabaseName) + "_DbContext()\r\n";
            str += "        {\r\n";
            str += "        \r\n";
            str += "        }\r\n";
            str += "        \r\n";
            str += "        /// <summary>\r\n";
            str += "        /// 全局数据库上下文构造方法\r\n";
            str += "        /// </summary>\r\n";
            str += "        /// <param name=\"connectionString\">数据库连接字符串</param>\r\n";
            str += "        public " + Common.FirstLetterUpper(DbInfo.DatabaseName) + "_DbContext(string connectionString) : base(connectionString)\r\n";
            str += "        {\r\n";
            foreach (TableClass item in TableList)
            {
                if (string.IsNullOrEmpty(ContextTbls) || ("," + ContextTbls.ToLower() + ",").IndexOf("," + item.TableName.ToLower() + ",") > -1)
                {
                    // Each generated Logic field gets the same connection string and the
                    // DatabaseType chosen above.
                    str += "                this." + item.TableName + ".ConnectionString = connectionString;\r\n";
                    str += "                this." + item.TableName + ".DatabaseType = DatabaseType." + databaseType + ";\r\n";
                }
            }
            str += "        }\r\n";
            str += "        \r\n";
            str += "        /// <summary>\r\n";
            str += "        /// 创建所有系统表\r\n";
            str += "        /// </summary>\r\n";
            str += "        /// <returns></returns>\r\n";
            str += "        public ExecuteResult CreateTable()\r\n";
            str += "        {\r\n";
            str += "                ExecuteResult er = new ExecuteResult();\r\n";
            foreach (TableClass item in TableList)
            {
                if (string.IsNullOrEmpty(ContextTbls) || ("," + ContextTbls.ToLower() + ",").IndexOf("," + item.TableName.ToLower() + ",") > -1)
                {
                    // The generated CreateTable calls each table's CreateTable in list order and
                    // returns the first result whose Success is false; with no tables it returns a
                    // fresh ExecuteResult.
                    str += "                er = " + item.TableName + ".CreateTable();\r\n";
                    str += "                if (!er.Success) return er;\r\n";
                }
            }
            str += "                return er;\r\n";
            str += "        }\r\n";
            str += "    }\r\n";
            str += "}\r\n";
            return str;
        }

        /// <summary>
        /// 创建数据表类文件
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public string CreateTableClass(string tableName)
        {
            // The column list is fetched before anything else, using the database name and type
            // string from DbInfo and the table name as given.
            List<FieldClass> fieldList = this.BaseDbContext.FetchBaseDbLogic().GetTblFieldListByConnString(DbInfo.DatabaseName, DbInfo.DatabaseType, tableName);
            string str = string.Empty;
            str += "using System;\r\n";
            str += "using System.Collections.Generic;\r\n";
            str += "using System.Linq;\r\n";
            str += "using System.Text;\r\n";
            str += "using System.Data;\r\n";
            str += "using Fdb;\r\n";
            str += "using Fdb.Model;\r\n";
            str += "\r\n";
            string tableCNName = tableName;
            // Looks up the table's TableCNName case-insensitively for the summary line, falling
            // back to tableName itself; every entry scanned up to the match is capitalized in
            // place.
            foreach (var item in TableList)
            {
                item.TableName = Common.FirstLetterUpper(item.TableName);
                if (item.TableName.ToLower().Equals(tableName.ToLower()))
                {
                    tableCNName = item.TableCNName;
                    break;
                }
            }
            str += "namespace Model\r\n";
            str += "{\r\n";
            str += "    /// <summary>\r\n";
            str += "    /// " + tableCNName + "\r\n";
            // The generated summary stamps the local time of generation, so output for the same
            // table differs between runs.
            str += "    /// " + DateTime.Now.ToString() + "\r\n";
            // More than one primary-key column adds a warning to the summary; each such column
            // still gets its own [DbKey] below.
            if (fieldList.Count(p => p.IsPrimaryKey == true) > 1)
            {
                str += "    /// 注：此实体包含多个主键属性[DbKey]，请在对应数据表增加一个组合的字段，再生成实体代码。\r\n";
                str += "    /// 此版本Fdb只支持单字段主键。\r\n";
                str += "    /// 然后在实体代码中手动给组合的字段属性加上[DbKey]特性。\r\n";
            }
            str += "    /// </summary>\r\n";
            str += "    public class " + Common.FirstLetterUpper(tableName) + "\r\n";
            str += "    {\r\n";
            foreach (FieldClass item in fieldList)
            {
                str += "        /// <summary>\r\n";
                str += "        /// " + item.FieldCNName + "\r\n";
                str += "        /// </summary>\r\n";
                if (item.IsPrimaryKey)
                {
                    string strDbKey = "        [DbKey]\r\n";
                    // The sequence form is emitted only for Oracle with a decimal key column: for
                    // table "order" this writes [DbKey("SEQ_Order",true)], with the sequence name
                    // as the description and true as the second argument. Any other key gets a
                    // plain [DbKey].
                    if (DbInfo.DatabaseType.ToLower().Equals("oracle") && item.FieldTypeName.Equals("decimal"))
                    {
                        strDbKey = "        [DbKey(\"SEQ_" + Common.FirstLetterUpper(tableName) + "\",true)] //描述部分对应的是oracle序列，第二参数为true代表代码级别填充主键，false代表由数据表自动填充主键，如触发器完成填充。此处可自行修改！\r\n";
                    }
                    str += strDbKey;
                }
                // FieldTypeName and FieldName are emitted as given, so they must already be valid
                // C# type and identifier text.
                str += "        public " + item.FieldTypeName + " " + item.FieldName + " { get; set; }\r\n";
            }
            str += "    }\r\n";
            str += "}\r\n";
            return str;
        }
    }
}
