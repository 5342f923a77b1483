/*
 * Implements the data access shared by the database engines on ADO.NET; subclasses supply the
 * connection type and the statement that reads a new auto-increment id, and may override paging,
 * key column and column type SQL. Every query and command goes through Run, which opens a fresh
 * connection for each call or, when a transaction was given to the constructor, reuses that
 * transaction's connection and leaves it open. RunWithResult wraps Run and turns exceptions into
 * an ExecuteResult, while GetDataTable and GetDataObject let exceptions propagate. Entity methods
 * build SQL from _TableName and _KeyProperty and pass values as named parameters held in an
 * NHashtable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Fdb.Model;

namespace Fdb
{
    /// <summary>
    /// 各类数据库引擎共用的实现：连接、参数、增删改查与分页，数据库之间的差异由子类提供。
    /// </summary>
    public abstract class DbManager<T> : DBHandler<T>
    {
        protected DbManager(string connectionString, DatabaseType databaseType)
            : base(databaseType)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// When this constructor is used, Run sends every statement through the transaction's
        /// connection, so committing or rolling back stays with whoever owns that transaction.
        /// </summary>
        protected DbManager(string connectionString, DatabaseType databaseType, DbTransaction dbTransaction)
            : base(databaseType, dbTransaction)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// 创建数据库连接
        /// </summary>
        protected abstract DbConnection CreateConnection(string connString);

        /// <summary>
        /// 新增后读取自增主键的语句，与新增语句同批执行；为空则不读取
        /// </summary>
        protected abstract string NewIdSql { get; }

        /// <summary>
        /// 给查询语句加上排序与分页
        /// </summary>
        protected virtual string PageSql(string sql, string sortClause, int offset, int pageSize)
        {
            // Example: PageSql("select t.* from A t", "ID desc", 40, 20) gives "select t.* from A
            // t order by ID desc limit 20 offset 40"; with an empty sort clause the order by part
            // is dropped.
            return sql + (string.IsNullOrEmpty(sortClause) ? "" : " order by " + sortClause) + " limit " + pageSize + " offset " + offset;
        }

        /// <summary>
        /// 自增主键列的类型与约束
        /// </summary>
        protected virtual string KeyColumn
        {
            get { return "bigint not null auto_increment primary key"; }
        }

        /// <summary>
        /// 属性类型对应的列类型：整数、长整数、数字、浮点、日期，其余为文本
        /// </summary>
        protected virtual string ColumnType(Type type)
        {
            // The match is on Type.Name, so any type not listed, such as Boolean or Guid, falls to
            // varchar(255).
            switch (type.Name)
            {
                case "Int32":
                    return "int";
                case "Int64":
                    return "bigint";
                case "Decimal":
                    return "decimal(18,2)";
                case "Double":
                    return "double";
                case "DateTime":
                    return "datetime";
                default:
                    return "varchar(255)";
            }
        }

        protected string Prefix
        {
            // The SQL text uses this prefix for parameter placeholders, for example @ID, or :ID on
            // Oracle.
            get { return _DatabaseType == DatabaseType.Oracle ? ":" : "@"; }
        }

        protected virtual DbCommand CreateCommand(DbConnection conn, string sql, NHashtable ht)
        {
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            // The command is enlisted in the transaction when there is one; it is null otherwise.
            cmd.Transaction = _DbTransaction;
            if (ht != null)
            {
                foreach (string key in ht.Keys)
                {
                    DbParameter parameter = cmd.CreateParameter();
                    // On Oracle the parameter object's name has no prefix, while the SQL text
                    // refers to it with ":"; every other engine uses "@" in both places.
                    parameter.ParameterName = (_DatabaseType == DatabaseType.Oracle ? "" : Prefix) + key;
                    // A null value in the table is sent as DBNull.Value so the column is written
                    // as SQL NULL.
                    parameter.Value = ht[key] ?? DBNull.Value;
                    cmd.Parameters.Add(parameter);
                }
            }
            return cmd;
        }

        /// <summary>
        /// 在连接上执行操作；有事务时使用事务的连接且不关闭
        /// </summary>
        protected TResult Run<TResult>(string sql, NHashtable ht, Func<DbCommand, TResult> action)
        {
            // With a transaction the connection belongs to the transaction, so only the command is
            // disposed here.
            if (_DbTransaction != null)
            {
                using (DbCommand cmd = CreateCommand(_DbTransaction.Connection, sql, ht))
                {
                    return action(cmd);
                }
            }
            // Without a transaction, each call opens its own connection and disposes it when the
            // action returns, so no state is kept between calls.
            using (DbConnection conn = CreateConnection(connectionString))
            {
                conn.Open();
                using (DbCommand cmd = CreateCommand(conn, sql, ht))
                {
                    return action(cmd);
                }
            }
        }

        protected ExecuteResult RunWithResult(string sql, NHashtable ht, Func<DbCommand, int> action)
        {
            ExecuteResult result = new ExecuteResult();
            try
            {
                // For ExecuteNonQuery actions ID holds the affected row count; Insert puts the new
                // key here instead.
                result.ID = Run(sql, ht, action);
                result.Success = true;
            }
            catch (Exception ex)
            {
                // Failures never throw from here; callers must check Success and read the message
                // from ResultString.
                result.Success = false;
                result.ResultString = ex.Message;
            }
            return result;
        }

        private static DataTable Load(DbCommand cmd)
        {
            DataTable table = new DataTable();
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string name = reader.GetName(i);
                    // Duplicate column names, as from a join, get "1" appended until they are
                    // unique: three ID columns load as ID, ID1 and ID11.
                    while (table.Columns.Contains(name))
                    {
                        name += "1";
                    }
                    table.Columns.Add(name, reader.GetFieldType(i));
                }
                // One buffer is reused for every row, which works because Rows.Add copies the
                // values into the new row.
                object[] values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
            }
            return table;
        }

        private static string Where(string where)
        {
            return string.IsNullOrEmpty(where) ? "" : " where " + where;
        }

        private string KeyName
        {
            get { return _KeyProperty.Name; }
        }

        private NHashtable KeyParams(object value)
        {
            NHashtable ht = new NHashtable();
            ht.Add(KeyName, value);
            return ht;
        }

        private string KeyWhere
        {
            // With key property ID on MySQL this yields " where ID=@ID", and KeyParams supplies
            // the matching parameter.
            get { return " where " + KeyName + "=" + Prefix + KeyName; }
        }

        private ExecuteResult DeleteByKey(object value)
        {
            return RunWithResult("delete from " + _TableName + KeyWhere, KeyParams(value), cmd => cmd.ExecuteNonQuery());
        }

        /// <summary>
        /// 按实体T的属性新建其表：[DbKey]属性为自增主键，列类型取自属性类型
        /// </summary>
        public override ExecuteResult CreateTable()
        {
            // Nullable property types are unwrapped first, so int? maps like int; the [DbKey]
            // property takes KeyColumn instead. For example, long ID as key, string NAME and
            // decimal? AMT become "ID bigint not null auto_increment primary key, NAME
            // varchar(255), AMT decimal(18,2)".
            IEnumerable<string> columns = GetPropertyInfoArray().Select(p => p.Name + " " + (p.Name == _KeyProperty?.Name ? KeyColumn : ColumnType(Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType)));
            return ExecuteSQLWithResult("create table " + _TableName + " (" + string.Join(", ", columns) + ")");
        }

        public override ExecuteResult TestConnection()
        {
            // The action never runs the empty command text, so without a transaction success means
            // the connection opened; with a transaction it only checks that a command could be
            // made.
            return RunWithResult(string.Empty, null, cmd => 1);
        }

        public override DataTable GetDataTable(string sql)
        {
            return GetDataTable(sql, null);
        }

        public override DataTable GetDataTable(string sql, NHashtable ht)
        {
            return Run(sql, ht, Load);
        }

        public override ExecuteResult ExecuteSQLWithResult(string sql)
        {
            return ExecuteSQLWithResult(sql, null);
        }

        public override ExecuteResult ExecuteSQLWithResult(string sql, NHashtable ht)
        {
            return RunWithResult(sql, ht, cmd => cmd.ExecuteNonQuery());
        }

        /// <summary>
        /// Uses the given connection string in place of the configured one; ID gets the affected
        /// row count, and on failure only ResultString is set.
        /// </summary>
        public override ExecuteResult ExecuteSQLWithConn(string conn, string sql)
        {
            ExecuteResult result = new ExecuteResult();
            try
            {
                using (DbConnection connection = CreateConnection(conn))
                {
                    connection.Open();
                    using (DbCommand cmd = CreateCommand(connection, sql, null))
                    {
                        result.ID = cmd.ExecuteNonQuery();
                    }
                }
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.ResultString = ex.Message;
            }
            return result;
        }

        public override object GetDataObject(string sql)
        {
            return GetDataObject(sql, null);
        }

        public override object GetDataObject(string sql, NHashtable ht)
        {
            return Run(sql, ht, cmd => cmd.ExecuteScalar());
        }

        private string PagedSelect(PagedQuery pagedQuery)
        {
            // The main table is aliased t, so JoinStr, TMPWhereClause and the field list can refer
            // to its columns as t.column.
            return " from " + pagedQuery.TableName + " t " + pagedQuery.JoinStr + Where(pagedQuery.TMPWhereClause);
        }

        public override DataTable GetDataTable(PagedQuery pagedQuery)
        {
            string sql = "select " + (string.IsNullOrEmpty(pagedQuery.FieldIDS) ? "t.*" : pagedQuery.FieldIDS) + PagedSelect(pagedQuery);
            // Page numbers below 1 are treated as page 1, so the offset is never negative; page 3
            // of size 20 starts at offset 40.
            int pageIndex = Math.Max(pagedQuery.PageIndex, 1);
            // A page size of zero or less returns every matching row, still sorted when a sort
            // clause is set.
            sql = pagedQuery.PageSize > 0
                ? PageSql(sql, pagedQuery.SortClause, (pageIndex - 1) * pagedQuery.PageSize, pagedQuery.PageSize)
                : sql + (string.IsNullOrEmpty(pagedQuery.SortClause) ? "" : " order by " + pagedQuery.SortClause);
            DataTable table = GetDataTable(sql, pagedQuery.TMPParamList);
            // This records how many rows this page returned; the total across pages comes from
            // GetCount.
            pagedQuery.PageRecordCount = table.Rows.Count;
            return table;
        }

        public override int GetCount(PagedQuery pagedQuery)
        {
            // Reuses the same from, join and where text and parameters as the page query, without
            // sort or paging, so the total matches the pages.
            return Convert.ToInt32(GetDataObject("select count(*)" + PagedSelect(pagedQuery), pagedQuery.TMPParamList));
        }

        public override ExecuteResult Insert(string tableName, NHashtable ht)
        {
            List<string> keys = ht.Keys.Cast<string>().ToList();
            // Columns and placeholders both come from the table keys in one order: keys NAME and
            // CODE give "insert into X (NAME,CODE) values (@NAME,@CODE)".
            string sql = "insert into " + tableName + " (" + string.Join(",", keys) + ") values (" + string.Join(",", keys.Select(k => Prefix + k)) + ")";
            if (string.IsNullOrEmpty(NewIdSql))
            {
                return RunWithResult(sql, ht, cmd => { cmd.ExecuteNonQuery(); return 0; });
            }
            // The id statement runs in the same batch, and so on the same connection, as the
            // insert; ExecuteScalar returns the id it selects, which becomes result.ID.
            return RunWithResult(sql + ";" + NewIdSql, ht, cmd => Convert.ToInt32(cmd.ExecuteScalar()));
        }

        public override ExecuteResult Insert(T t)
        {
            NHashtable values = CreateContentValues(t);
            // A key of 0 is dropped from the column list so the database assigns the
            // auto-increment value.
            if (_KeyProperty != null && values.ContainsKey(KeyName) && Common.ConvertToLongWithOutNull(values[KeyName]) == 0)
            {
                values.Remove(KeyName);
            }
            // When Common.IsUseWithDescription holds for the key property, its description is used
            // as an Oracle-style sequence name: the next value is read first, written as the key,
            // and reported as the new ID.
            if (_KeyProperty != null && Common.IsUseWithDescription(_KeyProperty))
            {
                object next = GetDataObject("select " + Common.GetDescription(_KeyProperty) + ".NEXTVAL from dual");
                values[KeyName] = Convert.ToInt64(next);
                ExecuteResult result = Insert(_TableName, values);
                result.ID = Convert.ToInt32(next);
                return result;
            }
            return Insert(_TableName, values);
        }

        public override ExecuteResult Update(string tableName, NHashtable ht, string where)
        {
            // The where argument is appended as given, so it must carry its own "where" keyword;
            // an empty one updates every row.
            string sets = string.Join(",", ht.Keys.Cast<string>().Select(k => k + "=" + Prefix + k));
            return RunWithResult("update " + tableName + " set " + sets + " " + where, ht, cmd => cmd.ExecuteNonQuery());
        }

        public override ExecuteResult Update(T t)
        {
            NHashtable values = CreateContentValues(t);
            // The key is taken out before the SET list is built, so it is never assigned, then put
            // back only to fill the KeyWhere parameter.
            values.Remove(KeyName);
            string sets = string.Join(",", values.Keys.Cast<string>().Select(k => k + "=" + Prefix + k));
            values.Add(KeyName, _KeyProperty.GetValue(t, null));
            return RunWithResult("update " + _TableName + " set " + sets + KeyWhere, values, cmd => cmd.ExecuteNonQuery());
        }

        public override ExecuteResult Delete(long id)
        {
            return DeleteByKey(id);
        }

        public override ExecuteResult Delete(Guid guid)
        {
            // The Guid is passed in its string form, so it is compared against a text key column.
            return DeleteByKey(guid.ToString());
        }

        public override ExecuteResult Delete(T t)
        {
            return DeleteByKey(_KeyProperty.GetValue(t, null));
        }

        public override T Fetch(long id)
        {
            return Fetch("select * from " + _TableName + KeyWhere, KeyParams(id));
        }

        public override T Fetch(Guid guid)
        {
            return Fetch("select * from " + _TableName + KeyWhere, KeyParams(guid.ToString()));
        }

        public override T Fetch(string sql)
        {
            return Fetch(sql, null);
        }

        public override T Fetch(string sql, NHashtable ht)
        {
            return Fetch(GetDataRow(sql, ht));
        }

        public override T Fetch(T t)
        {
            // Builds the query from t's values and returns the first match, or default(T) when
            // nothing matches.
            return FetchList(t).FirstOrDefault();
        }

        public override List<T> FetchList()
        {
            return FetchList("select * from " + _TableName);
        }

        public override List<T> FetchList(string sql)
        {
            return FetchList(sql, null);
        }

        public override List<T> FetchList(string sql, NHashtable ht)
        {
            return FetchList(GetDataTable(sql, ht).Select());
        }

        public override List<T> FetchList(T t, string whereClause)
        {
            // Conditions from t come first, and an extra clause is joined with " and ", or used
            // alone when t sets no condition.
            string where = BuildWhere(t);
            if (!string.IsNullOrEmpty(whereClause))
            {
                where += (string.IsNullOrEmpty(where) ? "" : " and ") + whereClause;
            }
            return FetchList("select * from " + _TableName + Where(where), BuildParams(t));
        }

        public override List<T> FetchList(T t)
        {
            return FetchList(t, null);
        }

        public override List<T> FetchList(DataRow[] drs)
        {
            return drs.Select(Fetch).ToList();
        }

        public override List<T> FetchPageList(T t, PagedQuery pagedQuery)
        {
            // InitPagedQuery prepares pagedQuery from t before it is turned into SQL; FetchCount
            // does the same so the count and the page use the same conditions.
            InitPagedQuery(t, pagedQuery);
            return FetchList(GetDataTable(pagedQuery).Select());
        }

        public override int FetchCount(T t, PagedQuery pagedQuery)
        {
            InitPagedQuery(t, pagedQuery);
            return GetCount(pagedQuery);
        }

        public override int FetchCount(T t)
        {
            return Convert.ToInt32(GetDataObject("select count(*) from " + _TableName + Where(BuildWhere(t)), BuildParams(t)));
        }

        public override int RunProcedure(string storedProcName, IDataParameter[] parameters)
        {
            // The procedure's parameters are added directly instead of through an NHashtable, so
            // their names are used as given.
            return Run(storedProcName, null, cmd =>
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddRange(parameters);
                cmd.ExecuteNonQuery();
                // Clearing detaches the caller's parameter objects from this command after it
                // runs; the method returns 1 whenever no exception occurs.
                cmd.Parameters.Clear();
                return 1;
            });
        }
    }
}
