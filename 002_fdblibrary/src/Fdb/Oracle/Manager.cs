using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Fdb.Model;
using Oracle.ManagedDataAccess.Client;

namespace Fdb.Oracle
{
    /// <summary>
    /// Oracle数据库引擎：参数前缀为冒号，主键由[DbKey("SEQ_…", true)]指定的序列填充
    /// </summary>
    public class Manager<T> : DbManager<T>
    {
        public Manager(string connectionString, DatabaseType databaseType)
            : base(connectionString, databaseType)
        {
        }

        protected override DbConnection CreateConnection(string connString)
        {
            return new OracleConnection(connString);
        }

        protected override DbCommand CreateCommand(DbConnection conn, string sql, NHashtable ht)
        {
            DbCommand cmd = base.CreateCommand(conn, sql, ht);
            ((OracleCommand)cmd).BindByName = true;
            return cmd;
        }

        protected override string NewIdSql
        {
            get { return null; }
        }

        protected override string PageSql(string sql, string sortClause, int offset, int pageSize)
        {
            return sql + (string.IsNullOrEmpty(sortClause) ? "" : " order by " + sortClause) + " offset " + offset + " rows fetch next " + pageSize + " rows only";
        }

        public override List<TableClass> GetDbTableList(string dbname)
        {
            List<TableClass> list = new List<TableClass>();
            foreach (DataRow dr in GetDataTable("select t.table_name, c.comments from user_tables t left join user_tab_comments c on c.table_name=t.table_name order by t.table_name").Rows)
            {
                list.Add(new TableClass { TableName = dr[0].ToString(), TableCNName = dr[1].ToString() });
            }
            return list;
        }

        public override List<FieldClass> GetTblFieldList(string dbname, string tblname)
        {
            NHashtable ht = new NHashtable();
            ht.Add("tblname", tblname);
            string sql = "select c.column_name, cc.comments, c.data_type, (select count(*) from user_constraints uc join user_cons_columns ucc on ucc.constraint_name=uc.constraint_name"
                + " where uc.constraint_type='P' and uc.table_name=c.table_name and ucc.column_name=c.column_name) pk"
                + " from user_tab_columns c left join user_col_comments cc on cc.table_name=c.table_name and cc.column_name=c.column_name where c.table_name=upper(:tblname) order by c.column_id";
            List<FieldClass> list = new List<FieldClass>();
            foreach (DataRow dr in GetDataTable(sql, ht).Rows)
            {
                bool isKey = System.Convert.ToInt32(dr[3]) > 0;
                string dataType = dr[2].ToString().Split('(')[0];
                string type = isKey && dataType.ToLower() == "number" ? "decimal" : Common.GetOracleCSharpType(dataType);
                list.Add(new FieldClass { TableName = tblname, FieldName = dr[0].ToString(), FieldCNName = dr[1].ToString(), FieldTypeName = type, IsPrimaryKey = isKey });
            }
            return list;
        }
    }
}
