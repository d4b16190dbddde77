/*
 * Carries barcode payments, their queries and their refunds between the caller and a payment
 * channel, and records each step in pay reports through Log. The structs here describe result
 * fields and state codes. SubmitPay writes a USERPAYING report before calling the channel and
 * updates the report afterwards. Query finds the channel for the merchant sheet number and asks it
 * for the current state. Refund calls the channel's refund and inserts a report whose msg holds
 * the serialized RefundResult. QueryRefund reads that stored JSON back without contacting any
 * channel. Outcomes the code detects are returned through a numeric State and a Desc text.
 */
namespace PriteLor.MiddleWare
{
    using IKsPayBasic;
    using System;
    using DYH.Data.Settings.PayConfig;
    using DYH.Data.Settings.PayConfig.LogUtility;
    using Newtonsoft.Json;

    /// <summary>
    /// 返回给泰格的支付结果.
    /// </summary>
    public struct WPayResult
    {
        /// <summary>
        /// 返回商家单据(非支付通道单据)
        /// </summary>
        public string TradeNO { get; set; }
        /// <summary>
        /// 返回支付单号
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 支付状态: 0 失败, 1 成功, 2 未知或等待, 4 支付失败, 5 错误.
        /// </summary>
        public int State { get; set; }
        /// <summary>
        /// return ERR 则表示支付发生错误 , return "NULL" 则表示支付过程中出现未知状态, return "Cancel" 表示支付被主动取消。
        /// </summary>
        public string Desc { get; set; }
        /// <summary>
        /// 支付成功返回支付账户(买家账户)
        /// </summary>
        public string BuyerLogonID { get; set; }
        /// <summary>
        /// 额外数据“现金”/“代金券抵扣”等
        /// </summary>
        public string ExtendParams { get; set; }

    }
    /// <summary>
    /// 支付报文协议(国付宝 , 联动优势)
    /// </summary>
    public struct W82PayResult
    {
        /// <summary>
        /// 返回商家单据(非支付通道单据)
        /// </summary>
        public string TradeNO { get; set; }

        /// <summary>
        /// 返回支付单号
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 当lastPayStatus =2 (提交异常)，则需要调用C02查询接口，查询之前的支付状态
        /// </summary>
        public string lastPayStatus { get; set; }

        /// <summary>
        /// return ERR 则表示支付发生错误 , return "NULL" 则表示支付过程中出现未知状态, return "Cancel" 表示支付被主动取消。
        /// </summary>
        public int State { get; set; }

        /// <summary>
        /// return ERR 则表示支付发生错误 , return "NULL" 则表示支付过程中出现未知状态, return "Cancel" 表示支付被主动取消。
        /// </summary>
        public string Desc { get; set; }

        /// <summary>
        /// 支付成功返回支付账户(买家账户)
        /// </summary>
        public string BuyerLogonID { get; set; }
        /// <summary>
        /// 支付成功返回支付账户
        /// </summary>
        public string BuyerUserID { get; set; }

        /// <summary>
        /// 额外数据“现金”/“代金券抵扣”等
        /// </summary>
        public string ExtendParams { get; set; }
    }

    /// <summary>
    /// 退款报文协议(国付宝 , 联动优势)
    /// </summary>
    public struct W82RefundResult
    {
        /// <summary>
        /// 返回商家单据(非支付通道单据)
        /// </summary>
        public string TradeNO { get; set; }

        /// <summary>
        /// 返回支付单号
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 报文无法返回交易状态时, 当lastPayStatus=12(退款提交异常)状态下, 请求退款结果交易, BS-C16(w8001fundquery) , 查询结果, 确认首次支付结果
        /// </summary>
        public string lastPayStatus { get; set; }

        /// <summary>
        /// 退款状态: 0 失败, 1 成功, 4 未知.
        /// </summary>
        public int State { get; set; }

        /// <summary>
        /// return ERR 则表示支付发生错误 , return "NULL" 则表示支付过程中出现未知状态, return "Cancel" 表示支付被主动取消。
        /// </summary>
        public string Desc { get; set; }
    }

    /// <summary>
    /// 通用支付处理.
    /// </summary>
    internal class CommonPay
    {
        /// <summary>
        /// 获取单据所属的支付通道.
        /// </summary>
        public PayChannel GetPaySheetChannel(string out_sheet_no, string out_transaction_no = null, string sheet_no = null)
        {
            // Passes whichever of the three numbers the caller has to
            // ChannelSettings.GetReportChannel; Query passes only the merchant sheet number, while
            // Refund passes all three.
            return ChannelSettings.GetReportChannel(out_sheet_no, out_transaction_no, sheet_no);
        }

        /// <summary>
        /// 提交付款码支付.
        /// </summary>
        public PriteLor.WPayResult SubmitPay(string typeName, PayChannel channel, string remoteIp, string sheetNo, string subject, decimal amount, string userBarcode, string branchNo, string terminalID, string itemInfo)
        {
            // The user barcode is logged as "***" rather than its value.
            Log.WriteSysReport(string.Format("开始提交{0}支付,sheet_no:{1},subject:{2},amount:{3},userBarcode:{4},branch_no:{5},terminalID:{6},itemInfo:{7}",
                typeName, sheetNo, subject, amount, "***", branchNo, terminalID, itemInfo));

            PriteLor.WPayResult result = new PriteLor.WPayResult();
            // These checks run before any decoding or database write, and each failure returns
            // State 0 with a reason in Desc.
            if (string.IsNullOrEmpty(subject))
            {
                result.Desc = "支付失败，标题不能为空";
                result.State = 0;
                return result;
            }
            if (string.IsNullOrEmpty(sheetNo))
            {
                result.Desc = "支付失败，商户单据号不能为空";
                result.State = 0;
                return result;
            }
            if (string.IsNullOrEmpty(userBarcode))
            {
                result.Desc = "支付失败，条码不能为空";
                result.State = 0;
                return result;
            }

            // Both values are replaced by what TigerHandler.GetOrder returns for them, and the
            // replaced values are the ones stored in the report and sent to the channel.
            sheetNo = TigerHandler.GetOrder(sheetNo, 1);
            userBarcode = TigerHandler.GetOrder(userBarcode, 1);
            if (string.IsNullOrEmpty(sheetNo))
            {
                result.Desc = "支付失败，无法解码支付单据号";
                result.State = 0;
                return result;
            }
            if (string.IsNullOrEmpty(userBarcode))
            {
                result.Desc = "支付失败，无法解码用户付款码";
                result.State = 0;
                return result;
            }

            string totalFee;
            try
            {
                // The amount goes to the channel in cents, so 12.34 becomes 1234. Convert.ToInt32
                // rounds a decimal to the nearest integer with halves going to even, so 12.345
                // gives 1234. A value outside the int range throws and returns State 0.
                int fee = Convert.ToInt32(amount * 100);
                totalFee = fee.ToString();
                PayReport report = new PayReport();
                report.out_sheet_no = sheetNo;
                report.amount = totalFee;
                report.auth_code = userBarcode;
                report.begin_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                report.pay_way = typeName;
                report.state = PayState.USERPAYING.ToString();
                report.channel = channel.ToString();
                report.terminalID = terminalID;
                report.remote_ip = remoteIp;
                // The USERPAYING report is inserted before the channel is called, so the payment
                // is on record even if the channel call never returns a result.
                Log.InsertPayReport(report);
            }
            catch (Exception ex)
            {
                result.Desc = "支付失败, " + ex.Message;
                result.State = 0;
                return result;
            }

            PayResult payResult;
            try
            {
                // A throw here, or a null result turned into one, ends with State 2 and the error
                // text rather than State 0.
                payResult = channel.channel.submit(channel.mch_no, userBarcode, sheetNo, totalFee, remoteIp, terminalID, subject, itemInfo);
                if (payResult == null)
                {
                    throw new Exception("服务器没有返回信息");
                }

                PayReport report = new PayReport();
                report.out_sheet_no = sheetNo;
                report.sheet_no = payResult.sheet_no;
                report.out_transaction_id = payResult.out_transaction_id;
                report.wx_open_id = payResult.open_id;
                // The same open_id is stored in both the WeChat and the Alipay open id columns.
                report.ali_open_id = payResult.open_id;
                report.ali_buyer_id = payResult.buyer_id;
                report.end_time = payResult.pay_time;
                // The report keeps the channel's state only when both return_code and result_code
                // are SUCCESS; otherwise it records PAYERROR.
                report.state = (payResult.return_code == "SUCCESS" && payResult.result_code == "SUCCESS")
                    ? payResult.state.ToString()
                    : PayState.PAYERROR.ToString();
                // The update carries the same out_sheet_no as the report inserted before the
                // channel call.
                Log.UpdatePayReport(report);
            }
            catch (Exception ex)
            {
                Log.WriteSysReport("通道提交支付异常:" + ex.Message + ",异常:" + ex.InnerException?.Message);
                result.Desc = "交易提交异常," + ex.Message + ex.InnerException?.Message;
                result.State = 2;
                return result;
            }

            // return_code is checked before result_code, so when both fail, Desc carries
            // return_msg.
            if (payResult.return_code != "SUCCESS")
            {
                result.Desc = "支付失败, " + payResult.return_msg;
                result.State = 0;
                return result;
            }
            if (payResult.result_code != "SUCCESS")
            {
                result.Desc = "支付失败," + payResult.result_msg;
                result.State = 0;
                return result;
            }

            switch (payResult.state)
            {
                // On success, Code is set to result_code, which by this point is always "SUCCESS".
                case PayState.SUCCESS:
                    result.State = 1;
                    result.Desc = "下单成功";
                    result.Code = payResult.result_code;
                    // BuyerLogonID is filled only for typeName "微信" (from open_id) or "阿里" (from
                    // buyer_id), with a placeholder when the channel gave none; other type names
                    // leave it null.
                    if (typeName == "微信")
                    {
                        result.BuyerLogonID = string.IsNullOrEmpty(payResult.open_id) ? "断网无法获取" : payResult.open_id;
                    }
                    else if (typeName == "阿里")
                    {
                        result.BuyerLogonID = string.IsNullOrEmpty(payResult.buyer_id) ? "断网无法获取" : payResult.buyer_id;
                    }
                    result.TradeNO = payResult.out_transaction_id;
                    // ExtendParams lists the whole amount as cash and zero as voucher; for
                    // example, amount 12.5 gives PayFee "12.5" and then "0". The amount is
                    // converted to float before printing.
                    result.ExtendParams = "[{\"PayFee\":\"" + ((float)amount).ToString()
                        + "\",\"PayChannel\":\"现金付款\"},{\"PayFee\":\"" + "0"
                        + "\",\"PayChannel\":\"代金券抵扣\"}]";
                    break;
                case PayState.REVOKED:
                case PayState.PAYERROR:
                    result.State = 0;
                    result.Desc = "关闭或失败" + payResult.error_msg;
                    break;
                // Any other state, such as USERPAYING, is returned as State 2 with the channel
                // transaction id so the caller can query later.
                default:
                    result.State = 2;
                    result.TradeNO = payResult.out_transaction_id;
                    result.Desc = "等待用户输入密码";
                    break;
            }
            return result;
        }

        /// <summary>
        /// 查询交易结果.
        /// </summary>
        public PriteLor.WPayResult Query(string typeName, string trandNo, string sheetNo, string outSheetNo)
        {
            Log.WriteSysReport("查询" + typeName + "交易结果:trandNo" + trandNo + ",sheetNo:" + sheetNo + ",outSheetNo:" + outSheetNo);

            PriteLor.WPayResult result = new PriteLor.WPayResult();
            PayChannel channel;
            try
            {
                // Only outSheetNo is used to find the channel and to query it; a missing value is
                // turned into an exception so that it ends as State 0 with this text.
                if (string.IsNullOrEmpty(outSheetNo))
                {
                    throw new Exception("商户单据号不能为空");
                }
                channel = GetPaySheetChannel(outSheetNo, null, null);
            }
            catch (Exception ex)
            {
                // Failing to find the channel is treated as a definite failure, State 0, because
                // no query has been sent yet.
                result.State = 0;
                result.Desc = "支付失败,获取通道发生异常，" + ex.Message;
                return result;
            }

            QueryResult queryResult;
            try
            {
                // The result's fields are read right after the call, so a null result also throws
                // here and comes back as State 2.
                queryResult = channel.channel.query(channel.mch_no, outSheetNo, null, null);
                PayReport report = new PayReport();
                report.out_sheet_no = outSheetNo;
                report.sheet_no = queryResult.sheet_no;
                report.out_transaction_id = queryResult.out_transaction_id;
                report.wx_open_id = queryResult.open_id;
                report.ali_buyer_id = queryResult.buyer_id;
                // Unlike in SubmitPay, the Alipay open id column gets user_id here.
                report.ali_open_id = queryResult.user_id;
                report.end_time = queryResult.pay_time;
                report.state = (queryResult.return_code == "SUCCESS" && queryResult.result_code == "SUCCESS")
                    ? queryResult.state.ToString()
                    : PayState.PAYERROR.ToString();
                // The full query result, minus null properties, is stored as JSON in the report's
                // msg.
                report.msg = JsonConvert.SerializeObject(queryResult, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                Log.UpdatePayReport(report);
            }
            catch (Exception ex)
            {
                result.State = 2;
                result.Desc = "查询结果发生异常," + ex.Message;
                return result;
            }

            if (queryResult == null)
            {
                result.State = 2;
                result.Desc = "查询结果:返回空值";
                return result;
            }
            // A return_code or result_code of FAIL counts as a definite failure and gives State 0
            // before the state field is read.
            if (queryResult.return_code == "FAIL")
            {
                result.State = 0;
                result.Desc = "支付失败," + queryResult.return_msg;
                return result;
            }
            if (queryResult.result_code == "FAIL")
            {
                result.State = 0;
                result.Desc = "支付失败," + queryResult.result_msg;
                return result;
            }

            // The state mapping is: ERROR gives 5, USERPAYING and unlisted states give 2, SUCCESS
            // gives 1, REVOKED gives 0 and PAYERROR gives 4.
            switch (queryResult.state)
            {
                case PayState.ERROR:
                    result.State = 5;
                    result.Desc = queryResult.error_msg;
                    break;
                case PayState.USERPAYING:
                    result.State = 2;
                    result.TradeNO = queryResult.out_transaction_id;
                    result.Desc = "等待用户输入密码";
                    break;
                case PayState.SUCCESS:
                    result.State = 1;
                    result.Desc = "下单成功！";
                    result.Code = queryResult.result_code;
                    if (typeName == "微信")
                    {
                        result.BuyerLogonID = string.IsNullOrEmpty(queryResult.open_id) ? "断网无法获取" : queryResult.open_id;
                    }
                    else if (typeName == "阿里")
                    {
                        result.BuyerLogonID = string.IsNullOrEmpty(queryResult.buyer_id) ? "断网无法获取" : queryResult.buyer_id;
                    }
                    result.TradeNO = queryResult.out_transaction_id;
                    // Here the fee comes from the channel's total in cents rather than from a
                    // caller amount; for example, 1234 becomes 12.34.
                    result.ExtendParams = "[{\"PayFee\":\"" + (queryResult.total / 100f).ToString()
                        + "\",\"PayChannel\":\"现金付款\"},{\"PayFee\":\"" + 0f.ToString()
                        + "\",\"PayChannel\":\"代金券抵扣\"}]";
                    break;
                case PayState.REVOKED:
                    result.State = 0;
                    result.Desc = "订单已撤销，" + queryResult.error_msg;
                    break;
                case PayState.PAYERROR:
                    result.State = 4;
                    // Removes "支付失败" from the channel text so the prefix is not repeated; a null
                    // error_msg leaves just the prefix.
                    result.Desc = "支付失败," + queryResult.error_msg?.Replace("支付失败", "");
                    break;
                default:
                    result.State = 2;
                    result.Desc = "未知状态,重新查询结果";
                    break;
            }
            return result;
        }

        /// <summary>
        /// 商户退款.
        /// </summary>
        public PriteLor.W82RefundResult Refund(string refundSheetNo, string outSheetNo, string sheetNo, string transactionNo, decimal refundAmount, decimal sheetAmount = 0m)
        {
            Log.WriteSysReport(string.Format("商户退款,交易单据号:{0},泰格付款单据号:{1},退款金额:{2}", transactionNo, outSheetNo, refundAmount));

            PriteLor.W82RefundResult result = new PriteLor.W82RefundResult();
            // At least one of the three identifiers is required; refundSheetNo is not checked.
            if (string.IsNullOrEmpty(outSheetNo) && string.IsNullOrEmpty(sheetNo) && string.IsNullOrEmpty(transactionNo))
            {
                result.State = 0;
                result.Desc = "交易单号不能全部为空";
                return result;
            }

            RefundResult refundResult;
            try
            {
                PayChannel channel = GetPaySheetChannel(outSheetNo, transactionNo, sheetNo);
                int totalFee = 0;
                // When sheetAmount is 0, the stored report amount is used as-is, so it must
                // already be in cents, as SubmitPay records it. An empty stored amount throws and
                // ends as State 0. Otherwise sheetAmount is converted, so 50.00 becomes 5000.
                if (sheetAmount == 0m)
                {
                    PayReport payReport = Log.GetPaySheetChannel(sheetNo, outSheetNo, transactionNo);
                    if (string.IsNullOrEmpty(payReport.amount))
                    {
                        throw new Exception("无法退款，支付金额为空");
                    }
                    totalFee = Convert.ToInt32(payReport.amount);
                }
                else
                {
                    totalFee = Convert.ToInt32(sheetAmount * 100);
                }
                // The refund amount is also sent in cents, so refundAmount 5.5 gives 550.
                int refundFee = Convert.ToInt32(refundAmount * 100);

                refundResult = channel.channel.refund(channel.mch_no, refundSheetNo, outSheetNo, transactionNo, sheetNo, totalFee.ToString(), refundFee.ToString());

                // The refund gets its own report row keyed by refundSheetNo, with pay_way "RC" and
                // source_sheet set to the original sheet number returned by the channel.
                PayReport report = new PayReport
                {
                    out_sheet_no = refundSheetNo,
                    sheet_no = refundResult.refund_sheet_no,
                    out_transaction_id = refundResult.out_refund_sheet_no,
                    amount = refundResult.refund_total.ToString()
                };
                report.state = (refundResult.return_code == "SUCCESS" && refundResult.result_code == "SUCCESS")
                    ? refundResult.state.ToString()
                    : PayState.REFUNDERROR.ToString();
                report.begin_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                report.end_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                report.pay_way = "RC";
                report.source_sheet = refundResult.out_sheet_no;
                // Unlike in SubmitPay, the channel column holds the whole PayChannel as JSON, and
                // msg holds the RefundResult JSON that QueryRefund later deserializes.
                report.channel = JsonConvert.SerializeObject(channel, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                report.msg = JsonConvert.SerializeObject(refundResult, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                // The report is inserted before the FAIL checks below, so rejected refunds are
                // recorded too.
                Log.InsertPayReport(report);

                if (refundResult.return_code == "FAIL")
                {
                    result.State = 0;
                    result.Desc = refundResult.return_msg;
                    return result;
                }
                if (refundResult.result_code == "FAIL")
                {
                    result.State = 0;
                    result.Desc = refundResult.result_msg;
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Any exception during a refund, including one from the channel call, gives State
                // 0, whereas SubmitPay treats channel exceptions as State 2.
                result.State = 0;
                result.Desc = ex.Message;
                return result;
            }

            // REFUND and REFUNDSUCCESS give State 1, REFUNDERROR gives 0, and any other state
            // gives 4 with the channel's error text.
            switch (refundResult.state)
            {
                case PayState.REFUND:
                case PayState.REFUNDSUCCESS:
                    result.State = 1;
                    result.TradeNO = refundResult.out_transaction_id;
                    result.Code = refundResult.return_code;
                    result.Desc = "撤单成功！";
                    break;
                case PayState.REFUNDERROR:
                    result.State = 0;
                    result.Desc = refundResult.error_msg;
                    break;
                default:
                    result.State = 4;
                    result.Desc = refundResult.error_msg;
                    break;
            }
            return result;
        }

        /// <summary>
        /// 查询商户退款记录(按退款单号, 没有退款单号时按原支付单号).
        /// </summary>
        public PriteLor.WPayResult QueryRefund(string refundSheetNo, string outSheetNo)
        {
            Log.WriteSysReport("查询退款结果:退款单据号:" + refundSheetNo + ",泰格付款单据号:" + outSheetNo);

            PriteLor.WPayResult result = new PriteLor.WPayResult();
            // The outcome comes from the stored refund report alone; no channel is contacted.
            PayReport report = Log.GetRefundReport(refundSheetNo, outSheetNo);
            if (report == null)
            {
                result.State = 0;
                result.Desc = "没有找到退款记录";
                return result;
            }

            // report.msg is expected to hold the RefundResult JSON that Refund writes.
            RefundResult refundResult = JsonConvert.DeserializeObject<RefundResult>(report.msg);
            // Anything not rejected by these three checks is reported as success, State 1.
            if (refundResult.return_code == "FAIL" || refundResult.result_code == "FAIL" || refundResult.state == PayState.REFUNDERROR)
            {
                result.State = 0;
                result.Desc = "退款失败," + refundResult.return_msg + refundResult.result_msg;
                return result;
            }
            result.State = 1;
            result.Desc = "退款成功";
            result.Code = refundResult.refund_sheet_no;
            result.TradeNO = refundResult.out_transaction_id;
            // RefundFee is the refunded total in cents divided by 100, so 550 gives 5.5. RefundNo
            // is the report's out_sheet_no, which Refund sets to the refund sheet number.
            result.ExtendParams = "[{\"RefundFee\":\"" + (refundResult.refund_total / 100f).ToString() + "\",\"RefundNo\":\"" + report.out_sheet_no + "\"}]";
            return result;
        }
    }
}
