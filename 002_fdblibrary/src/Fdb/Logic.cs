/*
 * Generic data-access facade over one entity type T. Every call takes its engine from
 * DBHandlerFactory, using the ConnectionString and DatabaseType set on this instance, and passes
 * its arguments straight through. The two ByConnString methods instead take the database type as a
 * name string. Both properties must be set before any other call is made.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Fdb.Model;

namespace Fdb
{
    /// <summary>
    /// 数据表操作逻辑，按ConnectionString与DatabaseType交给对应的数据库引擎执行
    /// </summary>
    public class Logic<T>
    {
        public string ConnectionString { get; set; }

        public DatabaseType DatabaseType { get; set; }

        /// <summary>
        /// Asks the factory on each access, so changing ConnectionString or DatabaseType takes
        /// effect on the next call.
        /// </summary>
        private DBHandler<T> Handler
        {
            get { return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType); }
        }

        /// <summary>
        /// 按数据库类型名（mysql、sqlite、sqlserver、oracle）取引擎
        /// </summary>
        private DBHandler<T> HandlerOf(string databaseType)
        {
            // The name is parsed case-insensitively against DatabaseType's member names, so
            // "sqlserver" maps to SqlServer and "MYSQL" to Mysql; a name that matches no member
            // throws ArgumentException.
            return DBHandlerFactory.GetHandler<T>(ConnectionString, Enum.Parse<DatabaseType>(databaseType, true));
        }

        /// <summary>
        /// Uses this instance's ConnectionString with the engine named by databaseType, not the
        /// DatabaseType property.
        /// </summary>
        public List<TableClass> GetDbTableListByConnString(string dbname, string databaseType)
        {
            return HandlerOf(databaseType).GetDbTableList(dbname);
        }

        /// <summary>
        /// Lists the columns of tblname in database dbname, with the same engine choice as the
        /// table list.
        /// </summary>
        public List<FieldClass> GetTblFieldListByConnString(string dbname, string databaseType, string tblname)
        {
            return HandlerOf(databaseType).GetTblFieldList(dbname, tblname);
        }

        public T Fetch(long id) => Handler.Fetch(id);

        public T Fetch(T t) => Handler.Fetch(t);

        public T Fetch(string sql) => Handler.Fetch(sql);

        public List<T> FetchList() => Handler.FetchList();

        public List<T> FetchList(T t) => Handler.FetchList(t);

        public List<T> FetchList(string sql) => Handler.FetchList(sql);

        /// <summary>
        /// The NHashtable supplies the named parameters used in the SQL text.
        /// </summary>
        public List<T> FetchList(string sql, NHashtable ht) => Handler.FetchList(sql, ht);

        /// <summary>
        /// Filters by t and pages by pagedQuery; pair it with the FetchCount overload taking both
        /// to get the total.
        /// </summary>
        public List<T> FetchPageList(T t, PagedQuery pagedQuery) => Handler.FetchPageList(t, pagedQuery);

        public int FetchCount(T t) => Handler.FetchCount(t);

        public int FetchCount(T t, PagedQuery pagedQuery) => Handler.FetchCount(t, pagedQuery);

        /// <summary>
        /// Forwards to the engine's GetCount, not its FetchCount.
        /// </summary>
        public int FetchCount(PagedQuery pagedQuery) => Handler.GetCount(pagedQuery);

        public ExecuteResult Insert(T t) => Handler.Insert(t);

        public ExecuteResult Update(T t) => Handler.Update(t);

        public ExecuteResult Delete(long id) => Handler.Delete(id);

        public ExecuteResult Delete(T t) => Handler.Delete(t);

        /// <summary>
        /// Forwards to the engine's WriteToDb.
        /// </summary>
        public ExecuteResult WriteToDb(T t) => Handler.WriteToDb(t);

        public ExecuteResult ExecuteSQLWithResult(string sql) => Handler.ExecuteSQLWithResult(sql);

        /// <summary>
        /// Returns the single value the engine's GetDataObject reads from the query.
        /// </summary>
        public object FetchDataObject(string sql) => Handler.GetDataObject(sql);

        public object FetchDataObject(string sql, NHashtable ht) => Handler.GetDataObject(sql, ht);

        public DataTable FetchDataTable(string sql) => Handler.GetDataTable(sql);

        public DataTable FetchDataTable(string sql, NHashtable ht) => Handler.GetDataTable(sql, ht);

        public DataTable FetchDataTable(PagedQuery pagedQuery) => Handler.GetDataTable(pagedQuery);

        /// <summary>
        /// Writes a row into a named table from column-value pairs in ht, without going through T.
        /// </summary>
        public ExecuteResult Insert(string tableName, NHashtable ht) => Handler.Insert(tableName, ht);

        /// <summary>
        /// The where argument is passed on as a string.
        /// </summary>
        public ExecuteResult Update(string tableName, NHashtable ht, string where) => Handler.Update(tableName, ht, where);

        public int RunProcedure(string storedProcName, IDataParameter[] parameters) => Handler.RunProcedure(storedProcName, parameters);

        public bool IsTableExist(string tableName) => Handler.IsTableExist(tableName);

        public ExecuteResult CreateTable(string tableName) => Handler.CreateTable(tableName);

        /// <summary>
        /// The parameterless overload leaves the table name to the engine.
        /// </summary>
        public ExecuteResult CreateTable() => Handler.CreateTable();

        public ExecuteResult ModifyTable(string oldTableName, string newTableName) => Handler.ModifyTable(oldTableName, newTableName);

        public bool IsFieldExist(FieldClass field) => Handler.IsFieldExist(field);

        public ExecuteResult CreateField(FieldClass field) => Handler.CreateField(field);

        public ExecuteResult ModifyField(FieldClass oldField, FieldClass newField) => Handler.ModifyField(oldField, newField);

        public ExecuteResult DeleteField(FieldClass field) => Handler.DeleteField(field);
    }
}
