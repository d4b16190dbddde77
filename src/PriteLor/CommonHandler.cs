/*
 * Helpers that read a string from a JSON token by key or from a data reader column by name.
 */
using System.Data;
using Newtonsoft.Json.Linq;

namespace PriteLor
{
    /// <summary>
    /// 公共处理
    /// </summary>
    internal static class CommonHandler
    {
        /// <summary>
        /// 取json节点下key的值，没有时返回null
        /// </summary>
        public static string JsonString(JToken token, string key)
        {
            return token[key]?.ToString();
        }

        /// <summary>
        /// 按列名读取字符串，空值返回空字符串
        /// </summary>
        public static string GetReaderString(this IDataReader reader, string column)
        {
            // DBNull prints as an empty string, so database nulls become "", and surrounding
            // spaces are trimmed.
            return reader[column].ToString().Trim();
        }
    }
}
