/*
 * Turns the Bestpay setup on and off through sys_option rows and reports whether it is on.
 * IsEnable looks for bestp_server_url. Apply writes the server URL, the branch flag and the branch
 * URL, with both URLs pointing at the same middleware address, and marks position 12 of
 * tigerzjj_rights. Close deletes every bestp_ option and clears that position.
 */
namespace PriteLor.ConfigUtility
{
    using DYH.Data.Source;
    using System;
    using System.Text;
    /// <summary>
    /// 翼支付配置工具.
    /// 开启或关闭翼支付.
    /// </summary>
    public class BestPayUtility
    {
        private const string key = "bestp_server_url";

        public static bool IsEnable(IDataSource conn)
        {
            conn.CommandText = $"select 1 from sys_option where system_id = '{key}'";
            // True only when the scalar reads "1", which happens when a row with key
            // bestp_server_url exists.
            return conn.ExecuteScalar(false)?.ToString() == "1";
        }

        /// <summary>
        /// 开启翼支付.
        /// </summary>
        public static void Apply()
        {
            // The address is computed once and reused for both bestp_server_url and
            // bestp_branch_url; doubling single quotes keeps it a single SQL literal.
            var serverAddr = ("http://" + Configure.ServerIp + ":" + Configure.ServerPort + "/MiddleWare").Replace("'", "''");
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("DELETE sys_option WHERE system_id = 'bestp_server_url';");
            sb.AppendLine("INSERT INTO sys_option ( system_ID, system_name, system_value, is_changed ) VALUES ( 'bestp_server_url', '泰格翼支付中间件地址', '" + serverAddr + "', '110' ) ;");
            sb.AppendLine("DELETE sys_option WHERE system_ID = 'bestp_branch_flag';");
            sb.AppendLine("INSERT INTO sys_option (system_ID, system_name, system_value, is_changed ) VALUES ( 'bestp_branch_flag', '是否门店开启', '1', '000' ) ;");
            sb.Append("DELETE sys_option WHERE system_ID = 'bestp_branch_url';");
            sb.Append("INSERT INTO sys_option ( system_ID, system_name, system_value, is_changed )VALUES ( 'bestp_branch_url', '门店开启地址', '" + serverAddr + "', '000' ) ;");
            // When no tigerzjj_rights row exists, one is created with only position 12 set;
            // otherwise only position 12 of the existing value is changed.
            sb.AppendLine(" if not exists (select 1 from sys_option where lower(system_id)='tigerzjj_rights')");
            sb.Append(" begin");
            sb.Append(" INSERT INTO sys_option ( system_ID, system_name, system_value, is_changed )");
            sb.AppendLine(" VALUES ( 'tigerzjj_rights', '中间件授权', '0000000000010000', '000' ) ;");
            sb.Append(" end");
            sb.Append(" else");
            sb.Append(" begin");
            // Example: '0000000000000000' becomes characters 1-11, then '1', then characters
            // 13-16, giving '0000000000010000'.
            sb.Append(" update sys_option set system_value=SUBSTRING(system_value,1,11)+'1'+SUBSTRING(system_value,13,len(system_value)-12)");
            sb.AppendLine(" where lower(system_ID)='tigerzjj_rights'");
            sb.Append(" end");
            using (MSsqlSource conn = Global.conn)
            {
                conn.CommandText = sb.ToString();
                conn.ExecuteNonQuery(false);
            }
        }

        /// <summary>
        /// 关闭翼支付.
        /// </summary>
        public static void Close()
        {
            StringBuilder sb = new StringBuilder();
            // Reverses Apply by deleting the bestp_ options and writing '0' at position 12 of
            // tigerzjj_rights.
            sb.Append(" delete sys_option where system_id like 'bestp_%'");
            sb.Append(" update sys_option set system_value=SUBSTRING(system_value,1,11)+'0'+SUBSTRING(system_value,13,len(system_value)-12)");
            sb.Append(" where lower(system_ID)='tigerzjj_rights'\n");
            using (MSsqlSource conn = Global.conn)
            {
                conn.CommandText = sb.ToString();
                conn.ExecuteNonQuery(false);
            }
        }
    }
}
