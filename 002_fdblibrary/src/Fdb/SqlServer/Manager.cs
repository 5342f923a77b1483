/*
 * SQL Server engine: plugs provider-specific pieces into DbManager and reads the database catalog.
 * It supplies the connection type, the query for the new identity value, OFFSET/FETCH paging, the
 * key column definition and a column-type mapping. Table and column lists come from
 * information_schema through parameterized queries, using the base class's GetDataTable. The
 * transaction constructor passes the given DbTransaction to the base class.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Fdb.Model;
using Microsoft.Data.SqlClient;

namespace Fdb.SqlServer
{
    /// <summary>
    /// SQL Server数据库引擎
    /// </summary>
    public class Manager<T> : DbManager<T>
    {
        public Manager(string connectionString, DatabaseType databaseType)
            : base(connectionString, databaseType)
        {
        }

        public Manager(string connectionString, DatabaseType databaseType, DbTransaction dbTransaction)
            : base(connectionString, databaseType, dbTransaction)
        {
        }

        protected override DbConnection CreateConnection(string connString)
        {
            return new SqlConnection(connString);
        }

        protected override string NewIdSql
        {
            // SCOPE_IDENTITY returns the last identity value created in the current scope, so it
            // gives the new ID only when run in the same session and scope as the insert.
            get { return "select SCOPE_IDENTITY()"; }
        }

        protected override string PageSql(string sql, string sortClause, int offset, int pageSize)
        {
            // OFFSET/FETCH requires an ORDER BY, so an empty sort uses "(select null)": ("select *
            // from t", "", 20, 10) gives "select * from t order by (select null) offset 20 rows
            // fetch next 10 rows only".
            return sql + " order by " + (string.IsNullOrEmpty(sortClause) ? "(select null)" : sortClause) + " offset " + offset + " rows fetch next " + pageSize + " rows only";
        }

        protected override string KeyColumn
        {
            // Key columns are bigint identities starting at 1 and increasing by 1.
            get { return "bigint identity(1,1) primary key"; }
        }

        protected override string ColumnType(System.Type type)
        {
            // Matching is on the short type name, so a nullable double is named "Nullable`1" and
            // goes to the base mapping.
            switch (type.Name)
            {
                case "Double":
                    return "float";
                case "String":
                    return "nvarchar(255)";
                default:
                    return base.ColumnType(type);
            }
        }

        public override List<TableClass> GetDbTableList(string dbname)
        {
            NHashtable ht = new NHashtable();
            ht.Add("dbname", dbname);
            List<TableClass> list = new List<TableClass>();
            // Only base tables of the given catalog are listed, so views are excluded; rows come
            // sorted by name.
            foreach (DataRow dr in GetDataTable("select table_name from information_schema.tables where table_catalog=@dbname and table_type='BASE TABLE' order by table_name", ht).Rows)
            {
                // No description is read, so the display name repeats the table name.
                list.Add(new TableClass { TableName = dr[0].ToString(), TableCNName = dr[0].ToString() });
            }
            return list;
        }

        public override List<FieldClass> GetTblFieldList(string dbname, string tblname)
        {
            NHashtable ht = new NHashtable();
            ht.Add("dbname", dbname);
            ht.Add("tblname", tblname);
            // The pk column counts the PRIMARY KEY constraint entries that name this table and
            // column; any count above 0 marks the field as a key.
            string sql = "select c.column_name, c.data_type, (select count(*) from information_schema.table_constraints tc join information_schema.key_column_usage k on k.constraint_name=tc.constraint_name and k.table_name=tc.table_name"
                + " where tc.constraint_type='PRIMARY KEY' and tc.table_name=c.table_name and k.column_name=c.column_name) as pk"
                + " from information_schema.columns c where c.table_catalog=@dbname and c.table_name=@tblname order by c.ordinal_position";
            List<FieldClass> list = new List<FieldClass>();
            foreach (DataRow dr in GetDataTable(sql, ht).Rows)
            {
                // The data_type text is mapped through Common.GetSqlserverCSharpType; the display
                // name repeats the column name.
                list.Add(new FieldClass { TableName = tblname, FieldName = dr[0].ToString(), FieldCNName = dr[0].ToString(), FieldTypeName = Common.GetSqlserverCSharpType(dr[1].ToString()), IsPrimaryKey = System.Convert.ToInt32(dr[2]) > 0 });
            }
            return list;
        }
    }
}
