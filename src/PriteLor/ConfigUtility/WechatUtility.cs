/*
 * Turns the WeChat Pay setup on and off. Apply writes the I6 and I7 payment-way rows and the
 * wechat_zjj_url address built from the given IP and port, and it edits tigerzjj_rights. Close
 * deletes the wechat_ options and resets the same characters. IsEnable reports whether
 * wechat_zjj_url exists.
 */
namespace PriteLor.ConfigUtility
{
    using System;
    using DYH.Data.Source;
    using System.Text;
    class WechatUtility
    {
        public static bool IsEnable(IDataSource conn)
        {
            conn.CommandText = "select 1 from sys_option where system_id = 'wechat_zjj_url'";
            return conn.ExecuteScalar(false)?.ToString() == "1";
        }

        /// <summary>
        /// Unlike the other Apply methods, this one takes the address from the serverIp and port
        /// arguments rather than from Configure.
        /// </summary>
        public static void Apply(string serverIp, string port)
        {
            // Exceptions are caught and discarded, so Apply returns normally whether or not the
            // batch ran; IsEnable can show the outcome afterwards.
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("delete ba_payment_info where pay_way in('I6', 'I7');\n");
                // These inserts name no columns, so the nine values must match the column order of
                // ba_payment_info.
                sb.Append("insert ba_payment_info values('I6', '微信支付', 0, 1, '系统默认', getdate(), '系统默认,不能删除', '', '');\n");
                sb.Append("insert ba_payment_info values('I7', '微信优惠', 0, 1, '系统默认', getdate(), '系统默认,不能删除', '', '');\n");

                sb.Append("DELETE sys_option WHERE system_id = 'wechat_zjj_url';\n");
                sb.Append("INSERT INTO sys_option ( system_ID, system_name, system_value, is_changed )");
                sb.Append("VALUES ( 'wechat_zjj_url', '泰格微信支付中间件地址', '" + ("http://" + serverIp + ":" + port + "/MiddleWare").Replace("'", "''") + "', '110' ) ;\n");

                sb.Append(" if not exists (select 1 from sys_option where lower(system_id)='tigerzjj_rights')\n");
                sb.Append(" begin");
                sb.Append(" INSERT INTO sys_option ( system_ID, system_name, system_value, is_changed )");
                sb.Append(" VALUES ( 'tigerzjj_rights', '中间件授权', '0000000000100000', '000' ) ;\n");
                sb.Append(" end");
                sb.Append(" else");
                sb.Append(" begin");
                // Forces position 8 to '0', keeps positions 9-10, sets position 11 to '1' and
                // keeps the rest from position 12. For example, '0000000100000000' becomes
                // '0000000000100000', which matches the insert branch.
                sb.Append(" update sys_option set system_value=SUBSTRING(system_value,1,7)+'0'+SUBSTRING(system_value,9,2)+'1'+SUBSTRING(system_value,12,len(system_value)-11)");
                sb.Append(" where lower(system_ID)='tigerzjj_rights'\n");
                sb.Append(" end");
                using (MSsqlSource conn = Global.conn)
                {
                    conn.CommandText = sb.ToString();
                    conn.ExecuteNonQuery(false);
                }
            }
            catch (Exception)
            {

            }
        }

        public static bool Close()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(" delete sys_option where system_id like 'wechat_%'");
                // Writes '0' at both positions 8 and 11, undoing what Apply set; the method
                // returns false if the batch throws.
                sb.Append(" update sys_option set system_value=SUBSTRING(system_value,1,7)+'0'+SUBSTRING(system_value,9,2)+'0'+SUBSTRING(system_value,12,len(system_value)-11)");
                sb.Append(" where lower(system_ID)='tigerzjj_rights'\n");

                using (MSsqlSource conn = Global.conn)
                {
                    conn.CommandText = sb.ToString();
                    conn.ExecuteNonQuery(false);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
