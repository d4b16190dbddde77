// 替身: 外部库 DYH.Data.Settings.PayConfig (中间件设置、终端支付通道、支付报告与日志)。
// 只含中间件调用到的成员: 设置取自运行程序的 appSettings，支付报告保存在进程内存中，系统日志追加到日志文件。
namespace DYH.Data.Settings.PayConfig
{
    using System;
    using System.Configuration;
    using IKsPayBasic;
    using DYH.Data.Settings.PayConfig.LogUtility;

    /// <summary>
    /// 中间件设置(取自 appSettings).
    /// </summary>
    public static class Configure
    {
        public static string ServerIp = ConfigurationManager.AppSettings["ServerIp"];
        public static string Port = ConfigurationManager.AppSettings["Port"];
        public static string databaseServerIp = ConfigurationManager.AppSettings["databaseServerIp"];
        public static string databaseUser = ConfigurationManager.AppSettings["databaseUser"];
        public static string databasePassword = ConfigurationManager.AppSettings["databasePassword"];
        public static string databaseName = ConfigurationManager.AppSettings["databaseName"];
    }

    /// <summary>
    /// 支付通道: 通道接口与商户号.
    /// </summary>
    public class PayChannel
    {
        /// <summary>所有支付方式共用的支付服务商替身</summary>
        internal static readonly IPayChannel Server = new MemoryPayChannel();

        public IPayChannel channel;
        public string mch_no;

        /// <summary>
        /// 记入支付报告的通道描述(商户号), 由 ChannelSettings.GetReportChannel 读回.
        /// </summary>
        public override string ToString()
        {
            return mch_no;
        }
    }

    public static class ChannelSettings
    {
        /// <summary>
        /// 终端的支付通道: 商户号取自 appSettings 中以支付方式命名的设置.
        /// </summary>
        public static PayChannel GetTerminalChannel(string terminal, string payName, string keyName)
        {
            string mch_no = ConfigurationManager.AppSettings[payName];
            if (string.IsNullOrEmpty(mch_no))
            {
                throw new Exception(string.Format("{0}:{1} 没有配置{2}支付通道", keyName, terminal, payName));
            }
            return new PayChannel { channel = PayChannel.Server, mch_no = mch_no };
        }

        /// <summary>
        /// 单据支付时记录的支付通道.
        /// </summary>
        public static PayChannel GetReportChannel(string out_sheet_no, string out_transaction_no = null, string sheet_no = null)
        {
            PayReport report = Log.GetPaySheetChannel(sheet_no, out_sheet_no, out_transaction_no);
            if (report == null)
            {
                throw new Exception("没有找到单据的支付记录");
            }
            return new PayChannel { channel = PayChannel.Server, mch_no = report.channel };
        }
    }

    /// <summary>
    /// 支付报告.
    /// </summary>
    public class PayReport
    {
        public string out_sheet_no, sheet_no, out_transaction_id, amount, auth_code, begin_time, end_time, pay_way, state,
            channel, terminalID, remote_ip, wx_open_id, ali_open_id, ali_buyer_id, msg, source_sheet;
    }
}

namespace DYH.Data.Settings.PayConfig.LogUtility
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public static class Log
    {
        private const string RefundWay = "RC";
        private static readonly List<PayReport> Reports = new List<PayReport>();

        /// <summary>
        /// 系统日志: 追加一行到程序目录下 Log/yyyyMMdd.log.
        /// </summary>
        public static void WriteSysReport(string message)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            lock (Reports)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + message + Environment.NewLine);
            }
        }

        public static void InsertPayReport(PayReport report)
        {
            lock (Reports)
            {
                Reports.Add(report);
            }
        }

        /// <summary>
        /// 更新最近一条同商户单号的支付报告, 只填入更新所带的字段.
        /// </summary>
        public static void UpdatePayReport(PayReport update)
        {
            lock (Reports)
            {
                PayReport report = Reports.LastOrDefault(r => r.pay_way != RefundWay && r.out_sheet_no == update.out_sheet_no);
                if (report == null)
                {
                    return;
                }
                foreach (var field in typeof(PayReport).GetFields())
                {
                    if (field.GetValue(update) != null)
                    {
                        field.SetValue(report, field.GetValue(update));
                    }
                }
            }
        }

        /// <summary>
        /// 按通道单号、商户单号或交易号找最近的支付报告(不含退款), 没有时返回 null.
        /// </summary>
        public static PayReport GetPaySheetChannel(string sheet_no, string out_sheet_no, string transaction_no)
        {
            lock (Reports)
            {
                return Reports.LastOrDefault(r => r.pay_way != RefundWay
                    && ((!string.IsNullOrEmpty(sheet_no) && r.sheet_no == sheet_no)
                    || (!string.IsNullOrEmpty(out_sheet_no) && r.out_sheet_no == out_sheet_no)
                    || (!string.IsNullOrEmpty(transaction_no) && r.out_transaction_id == transaction_no)));
            }
        }

        /// <summary>
        /// 按退款单号, 或没有退款单号时按原支付单号, 找最近的退款报告, 没有时返回 null.
        /// </summary>
        public static PayReport GetRefundReport(string refund_sheet_no, string source_sheet)
        {
            lock (Reports)
            {
                return Reports.LastOrDefault(r => r.pay_way == RefundWay
                    && (string.IsNullOrEmpty(refund_sheet_no) ? r.source_sheet == source_sheet : r.out_sheet_no == refund_sheet_no));
            }
        }
    }
}
