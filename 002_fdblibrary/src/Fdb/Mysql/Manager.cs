/*
 * Supplies the MySQL connection and new-id statement to the shared engine base and adds schema
 * work on top of it: listing tables and columns from information_schema, mapping column types to
 * C# type names, and creating, renaming and altering tables and columns with DDL. Column and
 * existence lookups compare table and column names in lower case, and the existence checks look
 * only in the connection's current database.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Fdb.Model;
using MySql.Data.MySqlClient;

namespace Fdb.Mysql
{
    /// <summary>
    /// MySQL（MariaDB）数据库引擎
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
            return new MySqlConnection(connString);
        }

        protected override string NewIdSql
        {
            // LAST_INSERT_ID is per connection, which holds because Insert runs it in the same
            // batch as the insert statement.
            get { return "select LAST_INSERT_ID()"; }
        }

        public override List<TableClass> GetDbTableList(string dbname)
        {
            NHashtable ht = new NHashtable();
            ht.Add("dbname", dbname);
            List<TableClass> list = new List<TableClass>();
            foreach (DataRow dr in GetDataTable("select table_name, table_comment from information_schema.tables where table_schema=@dbname order by table_name", ht).Rows)
            {
                list.Add(new TableClass { TableName = dr[0].ToString(), TableCNName = dr[1].ToString() });
            }
            return list;
        }

        public override List<FieldClass> GetTblFieldList(string dbname, string tblname)
        {
            NHashtable ht = new NHashtable();
            ht.Add("dbname", dbname);
            ht.Add("tblname", tblname);
            List<FieldClass> list = new List<FieldClass>();
            // Columns come back in their defined order, and the table name match ignores case.
            string sql = "select column_name, column_comment, data_type, column_key, is_nullable from information_schema.columns where table_schema=@dbname and lower(table_name)=lower(@tblname) order by ordinal_position";
            foreach (DataRow dr in GetDataTable(sql, ht).Rows)
            {
                // Only a column whose key type is PRI counts as the primary key; other indexed
                // columns do not.
                bool isKey = dr[3].ToString() == "PRI";
                string type;
                switch (dr[2].ToString().ToLower())
                {
                    case "tinyint":
                    case "smallint":
                    case "mediumint":
                    case "int":
                        type = "int";
                        break;
                    case "bigint":
                        type = "long";
                        break;
                    case "decimal":
                        type = "decimal";
                        break;
                    case "float":
                    case "double":
                        type = "double";
                        break;
                    case "date":
                    case "datetime":
                    case "timestamp":
                        type = "DateTime";
                        break;
                    default:
                        type = "string";
                        break;
                }
                // Nullable value types get a "?" suffix, while strings and key columns never do: a
                // nullable decimal column maps to "decimal?", a nullable varchar to "string".
                if (type != "string" && !isKey && dr[4].ToString() == "YES")
                {
                    type += "?";
                }
                list.Add(new FieldClass { TableName = tblname, FieldName = dr[0].ToString(), FieldCNName = dr[1].ToString(), FieldTypeName = type, IsPrimaryKey = isKey });
            }
            return list;
        }

        public override bool IsTableExist(string tableName)
        {
            NHashtable ht = new NHashtable();
            ht.Add("name", tableName);
            // Uses database() rather than a schema parameter, so it checks the database the
            // connection string selects.
            return System.Convert.ToInt32(GetDataObject("select count(*) from information_schema.tables where table_schema=database() and lower(table_name)=lower(@name)", ht)) > 0;
        }

        /// <summary>
        /// 新建业务表，包含系统字段
        /// </summary>
        public override ExecuteResult CreateTable(string tableName)
        {
            // Each new business table starts with a fixed set of system columns: an auto-increment
            // ID key, GUID, creator and editor ids with times, VER defaulting to 1, and NOTE.
            return ExecuteSQLWithResult("create table " + tableName + " (ID bigint not null auto_increment primary key, GUID varchar(50), ADDUSERID int, ADDTIME datetime, EDITUSERID int, EDITTIME datetime, VER int default 1, NOTE varchar(500)) default charset=utf8mb4");
        }

        public override ExecuteResult ModifyTable(string oldTableName, string newTableName)
        {
            return ExecuteSQLWithResult("rename table " + oldTableName + " to " + newTableName);
        }

        public override bool IsFieldExist(FieldClass field)
        {
            NHashtable ht = new NHashtable();
            ht.Add("tblname", field.TableName);
            ht.Add("fieldname", field.FieldName);
            return System.Convert.ToInt32(GetDataObject("select count(*) from information_schema.columns where table_schema=database() and lower(table_name)=lower(@tblname) and lower(column_name)=lower(@fieldname)", ht)) > 0;
        }

        /// <summary>
        /// 字段类型：1整数 2数字 3文本 4日期
        /// </summary>
        private static string GetColumnType(FieldClass field)
        {
            switch (field.FieldType)
            {
                case 1:
                    return "int";
                case 2:
                    // A length of 0 or less falls back to 18 digits and a negative scale to 0:
                    // length 10 with scale -1 gives decimal(10,0).
                    return "decimal(" + (field.FieldLength > 0 ? field.FieldLength : 18) + "," + System.Math.Max(field.FieldScale, 0) + ")";
                case 4:
                    return "datetime";
                default:
                    // Type 3 and any unlisted code become text, 255 characters long unless a
                    // positive length is set.
                    return "varchar(" + (field.FieldLength > 0 ? field.FieldLength : 255) + ")";
            }
        }

        public override ExecuteResult CreateField(FieldClass field)
        {
            return ExecuteSQLWithResult("alter table " + field.TableName + " add column " + field.FieldName + " " + GetColumnType(field));
        }

        public override ExecuteResult ModifyField(FieldClass oldField, FieldClass newField)
        {
            // "change column" renames and retypes in one statement, so newField must carry the
            // full column type even when only the name changes.
            return ExecuteSQLWithResult("alter table " + newField.TableName + " change column " + oldField.FieldName + " " + newField.FieldName + " " + GetColumnType(newField));
        }

        public override ExecuteResult DeleteField(FieldClass field)
        {
            return ExecuteSQLWithResult("alter table " + field.TableName + " drop column " + field.FieldName);
        }
    }
}
