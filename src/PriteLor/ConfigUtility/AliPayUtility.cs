/*
 * Turns the Alipay barcode-payment setup on and off by writing rows through Global.conn, and
 * reports whether it is on. IsEnable checks for the alipay_zjj_url option. Apply writes the I3 and
 * I5 payment-way rows, the middleware address and version options, and sets the seventh character
 * of the tigerzjj_rights string. Close deletes the alipay_ options and clears that character
 * again. Apply and Close each send their SQL text as one batch.
 */
namespace PriteLor.ConfigUtility
{
    using System;
    using DYH.Data.Source;
    using System.Text;
    class AliPayUtility
    {
        private const string key = "alipay_zjj_url";
        /// <summary>
        /// Returns true only when the scalar reads as "1", meaning a sys_option row with this key
        /// exists; a missing row gives no value and yields false.
        /// </summary>
        public static bool IsEnable(IDataSource conn)
        {
            conn.CommandText = $"select 1 from sys_option where system_id = '{key}'";
            return conn.ExecuteScalar(false)?.ToString() == "1";
        }
        
        public static void Apply()
        {
            StringBuilder sb = new StringBuilder();
            // Deleting I3 and I5 before inserting them lets Apply run again without duplicating
            // payment-way rows.
            sb.Append("DELETE ba_payment_info WHERE pay_way IN ( 'I3', 'I5' ) ;\n");
            sb.Append("INSERT ba_payment_info(pay_way,pay_name,pay_flag,display_flag,oper_id,oper_date,pay_memo,other1,other2) VALUES ( 'I3', '支付宝当面付', 0, 1, '系统默认', getdate () , '系统默认,不能删除', '', '' ) ;\n");
            sb.Append("INSERT ba_payment_info(pay_way,pay_name,pay_flag,display_flag,oper_id,oper_date,pay_memo,other1,other2) VALUES ( 'I5', '支付宝优惠', 0, 1, '系统默认', getdate () , '系统默认,不能删除', '', '' ) ;\n");


            sb.Append("DELETE sys_option WHERE system_id = 'alipay_zjj_url';\n");
            sb.Append("INSERT INTO sys_option ( system_ID, system_name, system_value, is_changed )");
            // The address is built from Configure.ServerIp and ServerPort, and any single quote is
            // doubled so the value stays one SQL string literal.
            sb.Append("VALUES ( 'alipay_zjj_url', '泰格支付宝中间件地址', '" + ("http://" + Configure.ServerIp + ":" + Configure.ServerPort + "/MiddleWare").Replace("'", "''") + "', '110' ) ;\n");

            sb.Append("DELETE sys_option WHERE system_ID = 'alipay_version_flag';\n");
            sb.Append("INSERT INTO sys_option ( system_ID, system_name, system_value, is_changed )");
            sb.Append("VALUES ( 'alipay_version_flag', '支付宝版本', '2', '000' ) ;\n");

            sb.Append(" if not exists (select 1 from sys_option where lower(system_id)='tigerzjj_rights')\n");
            sb.Append(" begin");
            sb.Append(" INSERT INTO sys_option ( system_ID, system_name, system_value, is_changed )");
            sb.Append(" VALUES ( 'tigerzjj_rights', '中间件授权', '0000001000000000', '000' ) ;\n");
            sb.Append(" end");
            sb.Append(" else\n");
            sb.Append(" begin");
            // Values shorter than 16 characters are first padded with zeros to 16, so position 7
            // exists before the next update replaces it.
            sb.Append(" if  exists(select 1 from sys_option where lower(system_id) = 'tigerzjj_rights' and len(system_value) < 16) \n");
            sb.Append(" begin");
            sb.Append(" update sys_option set system_value = LEFT(system_value + '0000000000000000', 16) where lower(system_id) = 'tigerzjj_rights' \n");
            sb.Append(" end ");
            // Keeps characters 1-6, writes '1' at position 7 and keeps the rest from position 8;
            // for '0000000000000000' this gives '0000001000000000', the same value the insert
            // branch uses.
            sb.Append(" update sys_option set system_value=SUBSTRING(system_value,1,6)+'1'+SUBSTRING(system_value,8,len(system_value)-7)");
            sb.Append(" where lower(system_ID)='tigerzjj_rights'\n");
            sb.Append(" end");

            using (MSsqlSource conn = Global.conn)
            {
                conn.CommandText = sb.ToString();
                conn.ExecuteNonQuery(false);
            }
        }

        public static void Close()
        {
            StringBuilder sb = new StringBuilder();
            // Removes every option whose id matches 'alipay_%' and writes '0' back at position 7
            // of tigerzjj_rights; the I3 and I5 payment rows are left in place.
            sb.Append(" delete sys_option where system_id like 'alipay_%'");
            sb.Append(" update sys_option set system_value=SUBSTRING(system_value,1,6)+'0'+SUBSTRING(system_value,8,len(system_value)-7)");
            sb.Append(" where lower(system_ID)='tigerzjj_rights'\n");

            using (MSsqlSource conn = Global.conn)
            {
                conn.CommandText = sb.ToString();
                conn.ExecuteNonQuery(false);
            }
        }
    }
}
