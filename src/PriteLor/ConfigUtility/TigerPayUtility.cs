/*
 * Turns the tpay_ payment setup on and off through sys_option rows and reports whether it is on.
 * Apply writes tpay_zjj_url with the middleware address and sets tpay_branch_flag to '1'. Close
 * deletes every tpay_ option. Neither method changes tigerzjj_rights.
 */
namespace PriteLor.ConfigUtility
{
    using DYH.Data.Source;
    using System;
    using System.Text;
    /// <summary>
    /// 泰格支付配置工具.
    /// 开启或关闭泰格支付.
    /// </summary>
    internal class TigerPayUtility
    {
        private const string key = "tpay_zjj_url";

        public static bool IsEnable(IDataSource conn)
        {
            conn.CommandText = $"select 1 from sys_option where system_id = '{key}'";
            // True only when a tpay_zjj_url row exists, which makes the scalar read "1".
            return conn.ExecuteScalar(false)?.ToString() == "1";
        }

        /// <summary>
        /// 泰格付款码设置.
        /// </summary>
        /// <returns>是否配置成功.</returns>
        public static bool Apply()
        {
            // Any exception raised while building the address or running the batch is caught and
            // turned into a false return.
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("DELETE sys_option WHERE system_ID = 'tpay_zjj_url';");
                sb.AppendLine("INSERT INTO sys_option ( system_ID, system_name, system_value, is_changed ) VALUES ( 'tpay_zjj_url', '泰格支付中间件地址', '" + ("http://" + Configure.ServerIp + ":" + Configure.ServerPort + "/MiddleWare").Replace("'", "''") + "', '110' ) ;");
                sb.AppendLine("DELETE sys_option WHERE system_ID = 'tpay_branch_flag';");
                sb.AppendLine("INSERT INTO sys_option (system_ID, system_name, system_value, is_changed )VALUES ('tpay_branch_flag', '是否门店开启', '1', '000' ) ;");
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

        /// <summary>
        /// 关闭泰格支付.
        /// </summary>
        public static void Close()
        {
            StringBuilder sb = new StringBuilder();
            // Close does not catch exceptions, so a failing batch reaches the caller.
            sb.Append(" delete sys_option where system_id like 'tpay_%'");
            using (MSsqlSource conn = Global.conn)
            {
                conn.CommandText = sb.ToString();
                conn.ExecuteNonQuery(false);
            }
        }
    }
}
