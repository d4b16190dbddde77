/*
 * Runs SQL queries and returns their results as CSV bytes, with a header row of column names. The
 * bytes are kept in a process-wide in-memory cache keyed by a caller-supplied string until an
 * expiry time. CsvLine formats one row and is also used to render single records; GetOrder picks
 * one caret-separated segment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using DYH.Data.Source;

namespace PriteLor
{
    /// <summary>
    /// 泰格通用处理
    /// </summary>
    internal static class TigerHandler
    {
        //csv缓存，key值：调用方传入的key，value:到期时间与csv内容
        private static readonly Dictionary<string, Tuple<DateTime, byte[]>> CsvCache = new Dictionary<string, Tuple<DateTime, byte[]>>();

        /// <summary>
        /// 取以^分隔的第index段(从1开始)，没有时返回空
        /// </summary>
        public static string GetOrder(string value, int index)
        {
            string[] parts = (value ?? "").Split('^');
            // Null is treated as empty; e.g. GetOrder("a^ b ^c", 2) gives "b", while index 0 or 4
            // gives "".
            return index >= 1 && index <= parts.Length ? parts[index - 1].Trim() : "";
        }

        /// <summary>
        /// 执行sql生成csv(首行为列名)，在cacheMinutes分钟内以key缓存
        /// </summary>
        public static byte[] GenerateDbfBySql(string sql, string key, int cacheMinutes)
        {
            // The lock covers only the lookup and the query runs outside it, so two callers
            // missing the same key may both query, and the later write wins.
            lock (CsvCache)
            {
                Tuple<DateTime, byte[]> cached;
                // A null or empty key skips caching entirely; an expired entry is not removed,
                // only overwritten below.
                if (!string.IsNullOrEmpty(key) && CsvCache.TryGetValue(key, out cached) && cached.Item1 > DateTime.Now)
                {
                    return cached.Item2;
                }
            }
            StringBuilder csv = new StringBuilder();
            using (MSsqlSource db = Global.conn)
            {
                db.CommandText = sql;
                using (DbDataReader reader = db.ExecuteReader(false))
                {
                    csv.Append(CsvLine(Enumerable.Range(0, reader.FieldCount).Select(reader.GetName)));
                    while (reader.Read())
                    {
                        csv.Append(CsvLine(Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
                    }
                }
            }
            // The bytes use Encoding.Default, so the output depends on the platform's default
            // encoding.
            byte[] data = Encoding.Default.GetBytes(csv.ToString());
            if (!string.IsNullOrEmpty(key))
            {
                lock (CsvCache)
                {
                    // Expiry is now plus cacheMinutes; with zero or negative minutes the entry is
                    // already stale at the next lookup.
                    CsvCache[key] = Tuple.Create(DateTime.Now.AddMinutes(cacheMinutes), data);
                }
            }
            return data;
        }

        /// <summary>
        /// csv的一行：逗号分隔，含逗号、引号或换行的值加引号
        /// </summary>
        public static string CsvLine(IEnumerable values)
        {
            List<string> fields = new List<string>();
            foreach (object value in values)
            {
                // Numbers use the invariant culture, so decimals always print with a dot whatever
                // the machine locale.
                string text = value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(value, CultureInfo.InvariantCulture);
                // Example: the value He said "hi", becomes "He said ""hi""," including the outer
                // quotes.
                fields.Add(text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text);
            }
            return string.Join(",", fields) + "\r\n";
        }
    }
}
