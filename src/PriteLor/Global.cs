/*
 * Each read of conn opens a new MSsqlSource with the database settings from
 * DYH.Data.Settings.PayConfig.Configure, passing 10 as the last argument; BeldeVo's Apply and
 * Revoke read it. Transaction is one static dictionary shared by all callers.
 */
using System.Collections.Generic;
using DYH.Data.Source;

namespace PriteLor
{
    internal static class Global
    {
        /// <summary>
        /// 构建数据链接源
        /// </summary>
        public static MSsqlSource conn
        {
            get
            {
                var link = new MSsqlSource();
                ((IDataSource)link).Open(DYH.Data.Settings.PayConfig.Configure.databaseServerIp, DYH.Data.Settings.PayConfig.Configure.databaseUser, DYH.Data.Settings.PayConfig.Configure.databasePassword, DYH.Data.Settings.PayConfig.Configure.databaseName, 10);
                return link;
            }
        }

        //用来存储上一次检验的记录特殊交易限制的，key值：当前小票条码+类型，value:0864:200
        public static Dictionary<string, string> Transaction = new Dictionary<string, string>();
    }
}
