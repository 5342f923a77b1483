/*
 * Reads a single query parameter out of a URL string.
 */
using System.Web;

namespace Business.PluginHelper
{
    /// <summary>
    /// 请求地址处理
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// 取地址中查询参数的值，没有时返回null
        /// </summary>
        public static string GetParamValue(string url, string name)
        {
            // A URL without "?" gives null; otherwise everything after the first "?" is parsed, so
            // "list?id=5&x=1" with name "id" yields "5", URL-decoded.
            int index = url.IndexOf('?');
            return index < 0 ? null : HttpUtility.ParseQueryString(url.Substring(index + 1))[name];
        }
    }
}
