/*
 * Lenient conversions from any object, going through ToString, that return a fixed fallback value
 * instead of throwing.
 */
namespace Business.UtilHelper
{
    /// <summary>
    /// 类型转换扩展
    /// </summary>
    public static class ConvertExt
    {
        /// <summary>
        /// 转为int，空或不是整数时返回-1
        /// </summary>
        public static int ToInt(this object str)
        {
            // -1 is also what "-1" parses to, so callers cannot tell a failed parse from a real
            // -1.
            if (str == null) return -1;

            int v = 0;
            // Parsing works on the ToString text: a boxed 7 gives 7, but "1.5" or a decimal 3.0
            // gives -1.
            if (!int.TryParse(str.ToString(), out v))
            {
                v = -1;
            }
            return v;
        }

        /// <summary>
        /// 转为decimal，空或不是数字时返回0
        /// </summary>
        public static decimal ToDecimal(this object str)
        {
            decimal v;
            // Null or unparsable input gives 0, the same as a real zero.
            return str != null && decimal.TryParse(str.ToString(), out v) ? v : 0;
        }

        /// <summary>
        /// 转为DateTime，空或不是日期时返回DateTime.MinValue
        /// </summary>
        public static DateTime ToDateTime(this object str)
        {
            DateTime v;
            // Parsing follows the current culture's date formats.
            return str != null && DateTime.TryParse(str.ToString(), out v) ? v : DateTime.MinValue;
        }

        /// <summary>
        /// 转为字符串，空时返回空串
        /// </summary>
        public static string ToStringEx(this object str)
        {
            return str == null ? string.Empty : str.ToString();
        }
    }
}
