/*
 * Turns a middleware-based payment feature on, off or checks its state by reading and writing rows
 * of the sys_option table. IsEnable reports whether the yunp_zjj_url row exists. Apply rewrites
 * three yunp_ rows that point at the middleware address and sets character 16 of the
 * tigerzjj_rights value to '1'. Close deletes every yunp_ row and sets that character to '0'.
 * Apply and Close each send one SQL batch over Global.conn and dispose that connection afterwards.
 */
using System.Linq;
using System.Text;

namespace PriteLor.ConfigUtility
{
    /// <summary>
    /// 处理云闪付
    /// </summary>
    class UnionPayUtility
    {
        /// <summary>
        /// Row id whose presence means the feature is on; Apply writes the same id as a literal.
        /// </summary>
        private const string key = "yunp_zjj_url";

        #region 外部操作*

        /// <summary>
        /// 判断是否开启，数据库中有这个设置
        /// </summary>
        /// <param name="conn">与中心库连接</param>
        public static bool IsEnable(DYH.Data.Source.IDataSource conn)
        {
            conn.CommandText = $"select 1 from sys_option where system_id = '{key}'";
            // select 1 yields the integer 1, whose text is "1"; a missing row gives null, so the
            // result is false.
            return conn.ExecuteScalar(false)?.ToString() == "1";
        }

        /// <summary>
        /// 申请增加参数
        /// </summary>
        public static void Apply()
        {
            // The address is built from the configured server IP and port, followed by
            // /MiddleWare.
            string middleware_url = "http://" + Configure.ServerIp + ":" + Configure.ServerPort + "/MiddleWare";
            StringBuilder buf = new StringBuilder();
            // Each row is deleted before it is inserted, so running Apply again still leaves one
            // row per id.
            buf.AppendLine("DELETE sys_option WHERE system_id = 'yunp_zjj_url';");
            buf.AppendLine("INSERT INTO sys_option(system_ID, system_name, system_value, is_changed) VALUES ( 'yunp_zjj_url', '云闪付中间件地址', '" + middleware_url + "', '是');");
            buf.AppendLine("DELETE sys_option WHERE system_ID = 'yunp_branch_flag';");
            buf.AppendLine("INSERT INTO sys_option ( system_ID, system_name, system_value, is_changed) VALUES ( 'yunp_branch_flag', '是否门店开启', '1', '是' );");
            buf.AppendLine("DELETE sys_option WHERE system_ID = 'yunp_branch_url';");
            buf.AppendLine("INSERT INTO sys_option ( system_ID, system_name, system_value, is_changed )VALUES ( 'yunp_branch_url', '门店开启地址', '" + middleware_url + "', '是' );");

            buf.AppendLine(" if not exists (select 1 from sys_option where lower(system_id)='tigerzjj_rights')");
            buf.Append(" begin");
            buf.Append(" INSERT INTO sys_option ( system_ID, system_name, system_value, is_changed )");//第一次添加，仅开启第16位
            buf.AppendLine(" VALUES ( 'tigerzjj_rights', '中间件授权', '0000000000000001', '000' ) ;");
            buf.Append(" end");
            buf.AppendLine(" else");
            buf.Append(" begin");
            // A value shorter than 16 is padded first, for example "101" becomes
            // "1010000000000000", so the position-16 update below has a character to replace.
            buf.AppendLine(" if  exists(select 1 from sys_option where lower(system_id) = 'tigerzjj_rights' and len(system_value) < 16) ");
            buf.Append(" begin");
            buf.AppendLine(" update sys_option set system_value = LEFT(system_value + '0000000000000001', 16) where lower(system_id) = 'tigerzjj_rights' ");
            buf.Append(" end ");

            // Keeps characters 1 to 15 and everything after 16, and changes only the 16th;
            // "1010000000000000" becomes "1010000000000001".
            buf.Append(" update sys_option set system_value=SUBSTRING(system_value,1,15)+'1'+SUBSTRING(system_value,17,len(system_value)-16)");
            buf.AppendLine(" where lower(system_ID)='tigerzjj_rights'");
            buf.Append(" end");

            using( var conn = Global.conn)
            {
                conn.CommandText = buf.ToString();
                conn.ExecuteNonQuery(false);
            }
        }

        /// <summary>
        /// 关闭云闪付
        /// </summary>
        public static void Close()
        {
            StringBuilder buf = new StringBuilder();
            //删除标志性参数
            buf.Append(" delete sys_option where system_id like 'yunp_%'");
            //权限关闭
            buf.Append(" update sys_option set system_value=SUBSTRING(system_value,1,15)+'0'+SUBSTRING(system_value,17,len(system_value)-16)");
            // The trailing newline ends the batch; the update touches only the 16th character.
            buf.Append(" where lower(system_ID)='tigerzjj_rights'\n");
            using (var conn = Global.conn)
            {
                conn.CommandText = buf.ToString();
                conn.ExecuteNonQuery(false);
            }
        }


        #endregion
    }
}
