// 替身: 支付服务商的服务器 (支付宝、微信支付、翼支付、云闪付)。这些服务器在此无法使用，
// 由这一个内存中的通道代替: 记录每笔订单及其金额并给出新的交易号，查询时答复订单状态，
// 退款不超过已付金额减去已退金额；重复的单据、未知的单据和非正的金额以 FAIL 拒绝。
namespace IKsPayBasic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class MemoryPayChannel : IPayChannel
    {
        private class Order
        {
            public string out_sheet_no, sheet_no, out_transaction_id, pay_time;
            public int total, refunded;
        }

        private readonly List<Order> orders = new List<Order>();
        private int serial;

        private string NextNo(string prefix)
        {
            return prefix + DateTime.Now.ToString("yyyyMMddHHmmss") + (++serial).ToString("D6");
        }

        private static T Fail<T>(T result, string message) where T : ChannelResult
        {
            result.return_code = "SUCCESS";
            result.result_code = "FAIL";
            result.result_msg = message;
            result.error_msg = message;
            result.state = PayState.PAYERROR;
            return result;
        }

        private Order Find(string out_sheet_no, string sheet_no, string out_transaction_id)
        {
            return orders.FirstOrDefault(o => (!string.IsNullOrEmpty(out_sheet_no) && o.out_sheet_no == out_sheet_no)
                || (!string.IsNullOrEmpty(sheet_no) && o.sheet_no == sheet_no)
                || (!string.IsNullOrEmpty(out_transaction_id) && o.out_transaction_id == out_transaction_id));
        }

        /// <summary>
        /// This stub ignores auth_code, mch_no and the other descriptive arguments, so any barcode
        /// pays at once. The real providers charge the buyer that the code belongs to and can
        /// answer that the user is still paying.
        /// </summary>
        public PayResult submit(string mch_no, string auth_code, string out_sheet_no, string total_fee, string remote_ip, string terminal_id, string subject, string item_info)
        {
            lock (orders)
            {
                int fee;
                if (!int.TryParse(total_fee, out fee) || fee <= 0)
                {
                    return Fail(new PayResult(), "金额必须大于0");
                }
                if (Find(out_sheet_no, null, null) != null)
                {
                    return Fail(new PayResult(), "商户订单号重复");
                }
                Order order = new Order { out_sheet_no = out_sheet_no, sheet_no = NextNo("P"), out_transaction_id = NextNo("T"), total = fee, pay_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
                orders.Add(order);
                return new PayResult { return_code = "SUCCESS", result_code = "SUCCESS", state = PayState.SUCCESS, out_sheet_no = order.out_sheet_no, sheet_no = order.sheet_no, out_transaction_id = order.out_transaction_id, pay_time = order.pay_time };
            }
        }

        public QueryResult query(string mch_no, string out_sheet_no, string sheet_no, string out_transaction_id)
        {
            lock (orders)
            {
                Order order = Find(out_sheet_no, sheet_no, out_transaction_id);
                if (order == null)
                {
                    return Fail(new QueryResult(), "订单不存在");
                }
                // Here a found order always answers SUCCESS, whereas a provider's query can also
                // report a payment still in progress or closed.
                return new QueryResult { return_code = "SUCCESS", result_code = "SUCCESS", state = PayState.SUCCESS, out_sheet_no = order.out_sheet_no, sheet_no = order.sheet_no, out_transaction_id = order.out_transaction_id, pay_time = order.pay_time, total = order.total };
            }
        }

        public RefundResult refund(string mch_no, string out_refund_sheet_no, string out_sheet_no, string out_transaction_id, string sheet_no, string total_fee, string refund_fee)
        {
            lock (orders)
            {
                Order order = Find(out_sheet_no, sheet_no, out_transaction_id);
                int fee;
                if (order == null)
                {
                    return Fail(new RefundResult(), "订单不存在");
                }
                if (!int.TryParse(refund_fee, out fee) || fee <= 0)
                {
                    return Fail(new RefundResult(), "退款金额必须大于0");
                }
                if (fee > order.total - order.refunded)
                {
                    return Fail(new RefundResult(), "退款金额超过可退金额");
                }
                order.refunded += fee;
                return new RefundResult { return_code = "SUCCESS", result_code = "SUCCESS", state = PayState.REFUNDSUCCESS, out_sheet_no = order.out_sheet_no, sheet_no = order.sheet_no, out_transaction_id = order.out_transaction_id, refund_sheet_no = NextNo("R"), out_refund_sheet_no = out_refund_sheet_no, refund_total = fee };
            }
        }
    }
}
