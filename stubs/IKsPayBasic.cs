// 替身: 外部库 IKsPayBasic (服务管理器的插件接口、支付通道接口与其结果类型)。
// 只含中间件调用到的成员；真实库由服务管理器与支付通道厂商提供。
namespace IKsPayBasic
{
    /// <summary>
    /// 服务管理器加载的支付服务插件.
    /// </summary>
    public interface IPayService
    {
        void Start();
        bool Stop();
        bool Pause();
        bool Continue();
        bool Apply();
        bool Revoke();
        bool isRun { get; }
        string msg { get; }
        string ServiceName { get; }
    }

    /// <summary>
    /// 支付通道(支付服务商)接口.
    /// </summary>
    public interface IPayChannel
    {
        PayResult submit(string mch_no, string auth_code, string out_sheet_no, string total_fee, string remote_ip, string terminal_id, string subject, string item_info);

        QueryResult query(string mch_no, string out_sheet_no, string sheet_no, string out_transaction_id);

        RefundResult refund(string mch_no, string out_refund_sheet_no, string out_sheet_no, string out_transaction_id, string sheet_no, string total_fee, string refund_fee);
    }

    /// <summary>
    /// 交易状态.
    /// </summary>
    public enum PayState
    {
        SUCCESS,
        USERPAYING,
        PAYERROR,
        REVOKED,
        ERROR,
        REFUND,
        REFUNDSUCCESS,
        REFUNDERROR
    }

    /// <summary>
    /// 通道应答的公共部分: return_code 为通信结果, result_code 为业务结果.
    /// </summary>
    public abstract class ChannelResult
    {
        public string return_code { get; set; }
        public string return_msg { get; set; }
        public string result_code { get; set; }
        public string result_msg { get; set; }
        public string error_msg { get; set; }
        public PayState state { get; set; }
        public string out_sheet_no { get; set; }
        public string sheet_no { get; set; }
        public string out_transaction_id { get; set; }
    }

    public class PayResult : ChannelResult
    {
        public string open_id { get; set; }
        public string buyer_id { get; set; }
        public string pay_time { get; set; }
    }

    public class QueryResult : PayResult
    {
        public string user_id { get; set; }
        /// <summary>支付金额(分)</summary>
        public int total { get; set; }
    }

    public class RefundResult : ChannelResult
    {
        public string refund_sheet_no { get; set; }
        public string out_refund_sheet_no { get; set; }
        /// <summary>退款金额(分)</summary>
        public int refund_total { get; set; }
    }
}
