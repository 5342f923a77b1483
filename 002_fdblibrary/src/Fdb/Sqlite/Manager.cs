using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Fdb.Model;
using Microsoft.Data.Sqlite;

namespace Fdb.Sqlite
{
    /// <summary>
    /// SQLite数据库引擎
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
            return new SqliteConnection(connString);
        }

        protected override string NewIdSql
        {
            get { return "select last_insert_rowid()"; }
        }

        protected override string KeyColumn
        {
            // SQLite assigns an auto-increment key only to a column declared integer primary key,
            // so the base bigint default is replaced.
            get { return "integer primary key autoincrement"; }
        }

        public override List<TableClass> GetDbTableList(string dbname)
        {
            List<TableClass> list = new List<TableClass>();
            // dbname is not used; the list covers every user table in the connected file, leaving
            // out the sqlite_ internal tables.
            foreach (DataRow dr in GetDataTable("select name from sqlite_master where type='table' and name not like 'sqlite_%' order by name").Rows)
            {
                list.Add(new TableClass { TableName = dr[0].ToString(), TableCNName = dr[0].ToString() });
            }
            return list;
        }

        public override List<FieldClass> GetTblFieldList(string dbname, string tblname)
        {
            List<FieldClass> list = new List<FieldClass>();
            NHashtable ht = new NHashtable();
            ht.Add("tblname", tblname);
            // notnull is quoted because it is an SQL keyword; pk is nonzero for each column of the
            // primary key.
            foreach (DataRow dr in GetDataTable("select name, type, \"notnull\", pk from pragma_table_info(@tblname)", ht).Rows)
            {
                bool isKey = System.Convert.ToInt32(dr["pk"]) > 0;
                string declared = dr["type"].ToString().ToUpper();
                string type = "string";
                // The checks run in this order, so a declared type such as BIGINT maps to int, or
                // to long on a key column, and NUMERIC(10,2) maps to decimal.
                if (declared.Contains("INT"))
                {
                    type = isKey ? "long" : "int";
                }
                else if (declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB"))
                {
                    type = "double";
                }
                else if (declared.Contains("DEC") || declared.Contains("NUM"))
                {
                    type = "decimal";
                }
                else if (declared.Contains("DATE") || declared.Contains("TIME"))
                {
                    type = "DateTime";
                }
                // As in the MySQL engine, only value types that are neither key nor NOT NULL get
                // the "?" suffix.
                if (type != "string" && !isKey && System.Convert.ToInt32(dr["notnull"]) == 0)
                {
                    type += "?";
                }
                list.Add(new FieldClass { TableName = tblname, FieldName = dr["name"].ToString(), FieldCNName = dr["name"].ToString(), FieldTypeName = type, IsPrimaryKey = isKey });
            }
            return list;
        }
    }
}
