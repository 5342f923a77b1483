/*
 * Static helpers shared by the data layer. One group uses reflection to read DbKey and
 * DbOnlyReadField attributes off a model type's public properties, which gives the key and
 * read-only columns and a key's description. Another group maps a boxed CLR value, by its runtime
 * type name, to DbType, MySqlDbType, SqlDbType or OracleDbType, and a third maps SQL Server and
 * Oracle column type names to C# type spellings. GetRealVal builds SQL literal text on top of
 * GetDbType, and the remaining helpers parse numbers with sentinel results or capitalize a first
 * letter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Fdb.Model;
using MySql.Data.MySqlClient;
using System.Data;
using System.Reflection;

namespace Fdb
{
    /// <summary>
    /// 公共类
    /// </summary>
    class Common
    {
        /// <summary>
        /// 获取指定格式模型类第一个键值字段
        /// </summary>
        /// <returns></returns>
        public static PropertyInfo GetFirstDbKeyField<T>()
        {
            // Takes the first entry of GetDbKeyFieldList. With several [DbKey] properties, the
            // pick follows the order reflection returns them in, which GetProperties does not
            // guarantee. A type with no [DbKey] yields null, which callers must check.
            List<PropertyInfo> list = GetDbKeyFieldList<T>();
            if (list.Count > 0)
            {
                return list[0];
            }
            return null;
        }

        /// <summary>
        /// 获取指定格式模型类键值字段集合
        /// </summary>
        /// <returns></returns>
        public static List<PropertyInfo> GetDbKeyFieldList<T>()
        {
            Type type =typeof(T);
            // GetProperties() with no flags returns public properties only, so a [DbKey] on a
            // non-public property is never found.
            PropertyInfo[] items = type.GetProperties();
            List<PropertyInfo> list = new List<PropertyInfo>();
            DbKey attr=null;
            foreach (PropertyInfo item in items)
            {
                // GetCustomAttribute returns null when the attribute is absent, and that is the
                // only test made; the attribute's own settings are not looked at here.
                attr = (DbKey)Attribute.GetCustomAttribute(item, typeof(DbKey));
                if (attr != null)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// 是否使用描述部分，oracle序列用
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public static bool IsUseWithDescription(PropertyInfo field)
        {
            // Returns false both when the field has no [DbKey] and when its DbKey has
            // IsUseWithDescription off, so callers cannot tell those two cases apart.
            DbKey attr = (DbKey)Attribute.GetCustomAttribute(field, typeof(DbKey));
            if (attr != null)
                return attr.IsUseWithDescription;
            return false;
        }

        /// <summary>
        /// 获取指定格式模型类只读字段集合
        /// </summary>
        /// <returns></returns>
        public static List<PropertyInfo> GetDbOnlyReadFieldList<T>()
        {
            // Same scan as GetDbKeyFieldList but for DbOnlyReadField; an empty list means no
            // public property carries that attribute.
            Type type = typeof(T);
            PropertyInfo[] items = type.GetProperties();
            List<PropertyInfo> list = new List<PropertyInfo>();
            DbOnlyReadField attr = null;
            foreach (PropertyInfo item in items)
            {
                attr = (DbOnlyReadField)Attribute.GetCustomAttribute(item, typeof(DbOnlyReadField));
                if (attr != null)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// 获取指定格式模型类指定字段描述
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public static string GetDescription(PropertyInfo field)
        {
            string str = string.Empty;
            // Only DbKey is read, so a property without [DbKey] gives an empty string, and a DbKey
            // whose Description is null passes that null through.
            DbKey attr = (DbKey)Attribute.GetCustomAttribute(field, typeof(DbKey));
            if (attr != null)
            {
                str = attr.Description;
            }
            return str;
        }

        /// <summary>
        /// 转换为long类型，失败返回Int64.MinValue
        /// </summary>
        /// <param name="dataObj"></param>
        /// <returns></returns>
        public static long ConvertToLongWithOutNull(object dataObj)
        {
            // Null, text that is not a whole number, and values past the long range all end in
            // Int64.MinValue, so that value doubles as the failure sign: "42" gives 42, while
            // "4.2" and null give Int64.MinValue. A real input of Int64.MinValue cannot be told
            // apart from a failure.
            if (dataObj == null)
            {
                return Int64.MinValue;
            }
            try
            {
                return long.Parse(dataObj.ToString());
            }
            catch (Exception)
            {
                return Int64.MinValue;
            }
        }

        /// <summary>
        /// 转为int类型，失败返回Int32.MinValue
        /// </summary>
        /// <param name="dataObj"></param>
        /// <returns></returns>
        public static int ConvertToIntWithMinValue(object dataObj)
        {
            // Parses the ToString text of the value, so a boxed long 3000000000 overflows int and
            // returns Int32.MinValue, as do null and "abc".
            if (dataObj == null)
            {
                return Int32.MinValue;
            }
            try
            {
                return int.Parse(dataObj.ToString());
            }
            catch (Exception)
            {
                return Int32.MinValue;
            }
        }

        /// <summary>
        /// 转换为int类型，失败返回Int32.MinValue
        /// </summary>
        /// <param name="dataObj"></param>
        /// <returns></returns>
        public static int ConvertToIntWithOutNull(object dataObj)
        {
            // Behaves the same as ConvertToIntWithMinValue: null, unparsable and out-of-range
            // input all return Int32.MinValue.
            if (dataObj == null)
            {
                return Int32.MinValue;
            }
            try
            {
                return int.Parse(dataObj.ToString());
            }
            catch (Exception)
            {
                return Int32.MinValue;
            }
        }

        /// <summary>
        /// 将object类型数据转为DbType类型
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DbType GetDbType(object value)
        {
            if (value == null)
            {
                return DbType.String;
            }
            // The switch compares full runtime type names, so only the exact types listed match; a
            // boxed long, decimal or bool reaches the default and is treated as String, as null is
            // above.
            switch (value.GetType().ToString())
            {
                case "System.Int32":
                    return DbType.Int32;
                case "System.String":
                    return DbType.String;
                case "System.DateTime":
                    return DbType.Date;
                case "System.Double":
                    return DbType.Double;
                case "System.Guid":
                    return DbType.Guid;
                // Bitmap is matched by its name, so no reference to System.Drawing is needed here.
                case "System.Drawing.Bitmap":
                    return DbType.Binary;
                default:
                    return DbType.String;
            }
        }

        /// <summary>
        /// 将object类型数据转为MySqlDbType类型
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static MySqlDbType GetMysqlDbType(object value)
        {
            if (value == null)
            {
                return MySqlDbType.String;
            }
            // Same name-based dispatch as GetDbType, with a Bitmap mapped to MediumBlob and every
            // unlisted type, and null, mapped to String.
            switch (value.GetType().ToString())
            {
                case "System.Int32":
                    return MySqlDbType.Int32;
                case "System.String":
                    return MySqlDbType.String;
                case "System.DateTime":
                    return MySqlDbType.Date;
                case "System.Double":
                    return MySqlDbType.Double;
                case "System.Guid":
                    return MySqlDbType.Guid;
                case "System.Drawing.Bitmap":
                    return MySqlDbType.MediumBlob;
                default:
                    return MySqlDbType.String;
            }
        }

        /// <summary>
        /// 获取type对应的sqlserver数据类型c#类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetSqlserverCSharpType(string type)
        {
            string str = string.Empty;
            // The name is lowercased first, so "NVarChar" and "nvarchar" both give "string". A
            // null name throws, and any name not listed falls to "string", including one with a
            // length such as "varchar(50)". Results mix C# keywords such as "int" and full
            // framework names such as "System.Guid".
            switch (type.ToLower())
            {
                case "int":
                    str = "int";
                    break;
                case "text":
                    str = "string";
                    break;
                case "bigint":
                    str = "long";
                    break;
                case "binary":
                    str = "System.Byte[]";
                    break;
                case "bit":
                    str = "boolean";
                    break;
                case "char":
                    str = "string";
                    break;
                case "datetime":
                    str = "DateTime";
                    break;
                case "decimal":
                    str = "double";
                    break;
                case "float":
                    str = "double";
                    break;
                case "image":
                    str = "System.Byte[]";
                    break;
                case "money":
                    str = "System.Decimal";
                    break;
                case "nchar":
                    str = "string";
                    break;
                case "ntext":
                    str = "string";
                    break;
                case "numeric":
                    str = "double";
                    break;
                case "nvarchar":
                    str = "string";
                    break;
                case "real":
                    str = "System.Single";
                    break;
                case "smalldatetime":
                    str = "DateTime";
                    break;
                case "smallint":
                    str = "int";
                    break;
                case "smallmoney":
                    str = "System.Decimal";
                    break;
                case "timestamp":
                    str = "System.Byte[]";
                    break;
                case "tinyint":
                    str = "System.Byte";
                    break;
                case "uniqueidentifier":
                    str = "System.Guid";
                    break;
                case "varbinary":
                    str = "System.Byte[]";
                    break;
                case "varchar":
                    str = "string";
                    break;
                case "sql_variant":
                    str = "Object";
                    break;
                default:
                    str = "string";
                    break;
            }
            return str;
        }

        /// <summary>
        /// 将object类型数据转为SqlDbType类型
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static SqlDbType ChangeToSqlserverType(object value)
        {
            if (value == null)
            {
                return SqlDbType.VarChar;
            }
            // Unlike the DbType and MySqlDbType mappings, a Double maps to Decimal here and a
            // Bitmap to Image; null and unlisted types become VarChar.
            switch (value.GetType().ToString())
            {
                case "System.Int32":
                    return SqlDbType.Int;
                case "System.String":
                    return SqlDbType.VarChar;
                case "System.DateTime":
                    return SqlDbType.DateTime;
                case "System.Double":
                    return SqlDbType.Decimal;
                case "System.Guid":
                    return SqlDbType.UniqueIdentifier;
                case "System.Drawing.Bitmap":
                    return SqlDbType.Image;
                default:
                    return SqlDbType.VarChar;
            }
        }

        /// <summary>
        /// 将object类型数据转为OracleDbType类型
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static global::Oracle.ManagedDataAccess.Client.OracleDbType ChangeToOracleType(object value)
        {
            if (value == null)
            {
                return global::Oracle.ManagedDataAccess.Client.OracleDbType.Varchar2;
            }
            // This mapping also recognises System.Decimal and sends a Guid to Varchar2 as text.
            // Unlike the other value mappings, it sends any unlisted type to Decimal rather than
            // to a string type; only null falls back to Varchar2.
            switch (value.GetType().ToString())
            {
                case "System.Int32":
                    return global::Oracle.ManagedDataAccess.Client.OracleDbType.Int32;
                case "System.Decimal":
                    return global::Oracle.ManagedDataAccess.Client.OracleDbType.Decimal;
                case "System.String":
                    return global::Oracle.ManagedDataAccess.Client.OracleDbType.Varchar2;
                case "System.DateTime":
                    return global::Oracle.ManagedDataAccess.Client.OracleDbType.Date;
                case "System.Double":
                    return global::Oracle.ManagedDataAccess.Client.OracleDbType.Double;
                case "System.Guid":
                    return global::Oracle.ManagedDataAccess.Client.OracleDbType.Varchar2;
                case "System.Drawing.Bitmap":
                    return global::Oracle.ManagedDataAccess.Client.OracleDbType.LongRaw;
                default:
                    return global::Oracle.ManagedDataAccess.Client.OracleDbType.Decimal;
            }
        }

        /// <summary>
        /// 获取type对应的oracle数据类型c#类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetOracleCSharpType(string type)
        {
            string str = string.Empty;
            // Exact match after lowercasing: "NUMBER" gives "double" and "INTEGER" gives "int". A
            // type written with size or precision, such as "number(10)" or "timestamp(6)", matches
            // nothing and falls to "string".
            switch (type.ToLower())
            {
                case "char":
                    str = "string";
                    break;
                case "nchar":
                    str = "string";
                    break;
                case "varchar":
                    str = "string";
                    break;
                case "varchar2":
                    str = "string";
                    break;
                case "nvarchar2":
                    str = "string";
                    break;
                case "raw":
                    str = "System.Byte[]";
                    break;
                case "long":
                    str = "string";
                    break;
                case "clob":
                    str = "string";
                    break;
                case "nclob":
                    str = "string";
                    break;
                case "number":
                    str = "double";
                    break;
                case "integer":
                    str = "int";
                    break;
                case "binary_float":
                    str = "double";
                    break;
                case "binary_double":
                    str = "double";
                    break;
                case "float":
                    str = "double";
                    break;
                case "real":
                    str = "double";
                    break;
                case "decimal":
                    str = "double";
                    break;
                case "date":
                    str = "DateTime";
                    break;
                case "timestamp":
                    str = "DateTime";
                    break;
                default:
                    str = "string";
                    break;
            }
            return str;
        }

        /// <summary>
        /// 根数据库类型转换为实际的sql值
        /// </summary>
        /// <param name="valObj"></param>
        /// <returns></returns>
        public static string GetRealVal(object valObj)
        {
            // Null becomes the unquoted SQL keyword null, so the result can be placed straight
            // into a statement.
            if (valObj == null)
            {
                return "null";
            }
            DbType type = GetDbType(valObj);
            // Int32 and Double go out unquoted through ToString, so 42 becomes 42; other numeric
            // types such as long reach the quoted branch below, because GetDbType maps them to
            // String.
            if (type == DbType.Int32 || type == DbType.Double)
            {
                return valObj.ToString();
            }
            if (type == DbType.Date)
            {
                // Dates are written as quoted 24-hour yyyy-MM-dd HH:mm:ss text, dropping any
                // fraction of a second.
                return "'" + Convert.ToDateTime(valObj).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            // Everything else, including a Guid, is quoted with each single quote doubled, so it's
            // becomes 'it''s'.
            return "'" + (valObj + string.Empty).Replace("'", "''") + "'";
        }

        /// <summary>
        /// 将所给字符串首字母转为大写
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string FirstLetterUpper(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            // StringBuilder.Replace with start 0 and count 1 swaps only the first character, so
            // "user" becomes "User" and later matching letters are left alone; char.ToUpper uses
            // the current culture.
            StringBuilder s = new StringBuilder(str);
            char c = char.ToUpper(s[0]);
            s.Replace(s[0], c, 0, 1);
            return s.ToString();
        }
    }

    /// <summary>
    /// ToInt is an extension on any object: null and text that int.TryParse rejects both give -1,
    /// so a genuine -1 looks the same as a failure.
    /// </summary>
    internal static class ConvertExt
    {
        public static int ToInt(this object str)
        {
            if (str == null) return -1;

            int v = 0;
            // TryParse sets v to 0 on failure, which is why v is overwritten with -1 right after.
            if (!int.TryParse(str.ToString(), out v))
            {
                v = -1;
            }
            return v;
        }
    }
}
