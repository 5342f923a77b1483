/*
 * Shared helpers for JSON values, DataTable conversion and merging, integer checks, MD5 hashing
 * and loading objects from a DLL by class name. All of them are static and keep no state.
 */
using System.Collections;
using System.Data;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Business.UtilHelper
{
    /// <summary>
    /// 公共方法
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// 取JSON对象中指定属性的值，不存在时返回空串
        /// </summary>
        public static string GetJsonElementValue(JsonElement json, string name)
        {
            // A non-object element or a missing property both return an empty string, never null.
            if (json.ValueKind != JsonValueKind.Object || !json.TryGetProperty(name, out JsonElement value))
            {
                return string.Empty;
            }
            switch (value.ValueKind)
            {
                case JsonValueKind.String:
                    return value.GetString();
                case JsonValueKind.Null:
                case JsonValueKind.Undefined:
                    return string.Empty;
                default:
                    // Numbers, booleans, arrays and objects come back as their raw JSON text, so
                    // 12 gives "12" and true gives "true".
                    return value.GetRawText();
            }
        }

        /// <summary>
        /// 把数据表转为行对象（列名-值）的集合
        /// </summary>
        public static ArrayList DataTableToArrayList(DataTable dt)
        {
            ArrayList list = new ArrayList();
            foreach (DataRow dr in dt.Rows)
            {
                Dictionary<string, object> row = new Dictionary<string, object>();
                foreach (DataColumn column in dt.Columns)
                {
                    // DBNull becomes null, so each row serializes as a plain name-to-value object.
                    row[column.ColumnName] = dr[column] == DBNull.Value ? null : dr[column];
                }
                list.Add(row);
            }
            return list;
        }

        /// <summary>
        /// 把两个数据表按行横向合并为一个表
        /// </summary>
        public static DataTable UniteDataTable(DataTable a, DataTable b, string tableName)
        {
            // Clone copies a's columns and schema but no rows.
            DataTable table = a.Clone();
            table.TableName = tableName;
            foreach (DataColumn column in b.Columns)
            {
                string name = column.ColumnName;
                // A clashing column name from b gets "1" appended until unique: ID becomes ID1, or
                // ID11 if ID1 is already taken.
                while (table.Columns.Contains(name))
                {
                    name += "1";
                }
                table.Columns.Add(name, column.DataType);
            }
            // Rows are paired by index and the result has as many rows as the longer table; with 3
            // rows in a and 5 in b, rows 4 and 5 hold only b's values.
            for (int i = 0; i < Math.Max(a.Rows.Count, b.Rows.Count); i++)
            {
                // The shorter table contributes an array of nulls, sized to its own column count
                // so the column positions stay aligned.
                object[] left = i < a.Rows.Count ? a.Rows[i].ItemArray : new object[a.Columns.Count];
                object[] right = i < b.Rows.Count ? b.Rows[i].ItemArray : new object[b.Columns.Count];
                table.Rows.Add(left.Concat(right).ToArray());
            }
            return table;
        }

        /// <summary>
        /// 是否整数
        /// </summary>
        public static bool IsInt(this string s)
        {
            return int.TryParse(s, out _);
        }

        /// <summary>
        /// MD5摘要，32位小写十六进制
        /// </summary>
        public static string Md5(string s)
        {
            // Null is hashed as an empty string; ToHexString yields upper-case hex, which is
            // lowered to 32 lower-case characters.
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s ?? string.Empty))).ToLower();
        }

        /// <summary>
        /// 从dll中创建指定类名（全名或类名）的对象
        /// </summary>
        public static object GetObjectFromDll(string dllPath, string className)
        {
            Assembly assembly = Assembly.LoadFrom(dllPath);
            // The full type name is tried first, then the first type whose short Name matches;
            // First throws when none does.
            Type type = assembly.GetType(className) ?? assembly.GetTypes().First(t => t.Name == className);
            // The found type needs a public parameterless constructor.
            return Activator.CreateInstance(type);
        }
    }
}
