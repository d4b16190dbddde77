/*
 * Switches off the lqb_ feature in one batch, in two ways. It queues SQL commands in cm_t_cmdata
 * for each branch listed in middleware_branch_setting with type MemberLQB and flag '1'. It also
 * removes the same settings from the local sys_t_system table. The outcome is reported through the
 * bool return and the message text.
 */
namespace PriteLor.ConfigureUtility
{
    using System.Text;
    using System.Windows.Forms;
    using System;

    /// <summary>
    /// 零钱包实体类.
    /// </summary>
    internal class LQBUtility
    {
        /// <summary>
        /// 关闭零钱包.
        /// </summary>
        /// <param name="message">提示消息.</param>
        /// <returns>是否关闭成功.</returns>
        public bool CloseLQB(ref string message)
        {
            try
            {
                StringBuilder strSql = new StringBuilder();

                //通知所有节点关闭零钱包
                strSql.Append("INSERT INTO cm_t_cmdata( com_data,update_date,branch_no)");
                // Each queued row carries the delete statement as text, with its inner quotes
                // doubled, and the branch number trimmed and wrapped in commas; for example, ' 01
                // ' becomes ',01,'.
                strSql.Append(string.Format("select  'delete sys_t_system where sys_var_id like''lqb_%''',getdate(),','+ltrim(rtrim(branch_no))+',' from middleware_branch_setting where type=" + ((int)(branchType.MemberLQB)).ToString() + " and flag='1'  "));
                strSql.Append("INSERT INTO cm_t_cmdata( com_data,update_date,branch_no)");
                strSql.Append(string.Format("select  'delete sys_t_system where sys_var_id =''pos_change_to_saving''',getdate(),','+ltrim(rtrim(branch_no))+',' from middleware_branch_setting where type=" + ((int)(branchType.MemberLQB)).ToString() + " and flag='1'  "));

                strSql.Append(" delete sys_t_system where sys_var_id like 'lqb_%'");
                strSql.Append(" delete from sys_t_system where lower(sys_var_id)='pos_change_to_saving'"); //清除零钱包主要参数
                strSql.Append(" update sys_t_system SET sys_var_value ='0' WHERE Upper ( LTRIM ( RTRIM ( sys_var_id ) ) ) ='POS_CHANGE_TO_SAVING' ");
                // Replaces the first character of tigerzjj_rights in sys_t_system with '0' and
                // keeps the rest; for example, '1000001000000000' becomes '0000001000000000'.
                strSql.Append(" update sys_t_system set sys_var_value='0'+SUBSTRING(sys_var_value,2,len(sys_var_value)-1)");
                strSql.Append(" where lower(sys_var_id)='tigerzjj_rights'\n");
                using (var conn = Global.conn)
                {
                    conn.CommandText = strSql.ToString();
                    conn.ExecuteNonQuery(false);
                }

                message = "零钱包功能已关闭，重启中间件后生效！";
                return true;
            }
            catch (Exception ex)
            {
                // On failure, the full exception text, not just its message, is handed back
                // through message.
                message = ex.ToString();
                return false;
            }
        }
    }
}
