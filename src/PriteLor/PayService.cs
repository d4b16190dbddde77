/*
 * Serves a point-of-sale middleware contract over WCF, covering card-based payment, refund and
 * query calls, stored-value card balance and top-up, and coupon selection. Each submit-and-pay
 * method first resolves the terminal's channel through ChannelSettings, then passes it to a fresh
 * CommonPay together with the caller's remote address. Query and refund methods go to CommonPay
 * directly. Card and coupon methods run SQL Server stored procedures through the MSsqlSource from
 * Global.conn and dispose it at the end of the call. The service runs as a single instance that
 * takes concurrent calls, and it holds no fields, so no state is shared between calls.
 */
using DYH.Data;
using DYH.Data.Settings.PayConfig;
using DYH.Data.Source;
using IKsPayBasic;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text;
using System.Web.Services.Protocols;
using PriteLor.MiddleWare;
using PriteLor.Ticket;

namespace PriteLor
{
    //http://msdn.microsoft.com/zh-cn/library/system.servicemodel.servicebehaviorattribute.aspx
    [SoapRpcService(RoutingStyle = SoapServiceRoutingStyle.SoapAction)]
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.Single, UseSynchronizationContext = false, Namespace = "http://tempuri.org/")]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    class PayService : IMiddleWare
    {
        /// <summary>
        /// Forwards to ChannelSettings with the fixed key "机器ID" as the third argument, so the
        /// channel is looked up by terminal ID for the named payment type.
        /// </summary>
        public PayChannel GetTerminalChannel(string terminalID, string payName)
        {

            return ChannelSettings.GetTerminalChannel(terminalID, payName, "机器ID");
        }

        /// <summary>
        /// Finds the channel from a sheet number rather than a terminal, through
        /// ChannelSettings.GetReportChannel.
        /// </summary>
        public PayChannel GetPaySheetChannel(string out_sheet_no)
        {

            return ChannelSettings.GetReportChannel(out_sheet_no);
        }


        public W82NewRetMsg GetItemPlu(string guid, string itemNo)
        {

            return new W82NewRetMsg { State = false, Message = "调用错误！" };

        }

        public W82NewRetMsg DZQCreateCalc(string branchNo, string payString, string saleString, string vipNo)
        {
            return new W82NewRetMsg { State = false, Message = "调用错误！" };
        }

        /// <summary>
        /// Returns the card's balances and holder details from the first row of pr_lqb_get_info.
        /// State is true only when a row is found. Every failure, including a missing connection,
        /// comes back as State false with a message rather than as an exception.
        /// </summary>
        public W82Cardinfo GetCardInfo(string branchNo, string terminalNo, string cardId)
        {
            W82Cardinfo CardInfo = new W82Cardinfo();
            try
            {
                // A null source is turned into an exception so that the catch block below reports
                // it like any other failure.
                using (MSsqlSource db = Global.conn)
                {
                    if (db == null) { throw new Exception("无法连接数据库"); }
                    db.CommandText = "pr_lqb_get_info";
                    db.CommandType = CommandType.StoredProcedure;
                    db.addParameter("@card_id", cardId, SqlDbType.VarChar, ParameterDirection.Input);
                    using (DbDataReader reader = db.ExecuteReader(false))
                    {
                        // Only the first row is read, and the columns are taken by position from 0
                        // to 7, so the procedure's column order must match these reads. A NULL in
                        // any of them makes GetString or GetDecimal throw, and that ends in the
                        // catch block.
                        if (reader.Read())
                        {
                            CardInfo.CardID = reader.GetString(0).Trim(); //卡号
                            CardInfo.CurrAmont = reader.GetDecimal(1);    //当前余额
                            CardInfo.LjAmount = reader.GetDecimal(2);     //累计消费
                            CardInfo.CrAmount = reader.GetDecimal(3);     //累计充值
                            CardInfo.JlAmount = reader.GetDecimal(4);     //累计奖励
                            CardInfo.LqbPass = reader.GetString(5).Trim();//零钱包密码
                            CardInfo.VipName = reader.GetString(6).Trim(); //姓名
                            CardInfo.MobileNo = reader.GetString(7).Trim();//手机号
                            CardInfo.State = true;
                        }
                        else
                        {
                            CardInfo.State = false;
                            CardInfo.Message = "没有找到卡信息,可能是卡状态错误。";
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // err.ToString() includes the exception type and stack trace, so callers receive
                // the full detail in Message.
                CardInfo.Message = "[系统一般错误]获取卡信息发生异常,错误信息:" + err.ToString();
                CardInfo.State = false;
            }
            return CardInfo;
        }

        public virtual W82PartialOrderResult YunPaySubmitPartialOrder(string sheetNo, string subject, decimal amount, string branchNo, string terminalID, string payTime, string[] otherParameters)
        {
            return new W82PartialOrderResult();
        }

        public W82RetMsg PayOrTopUP(string branchNo, string terminalNo, string trans_no, string lqb_pass, string cardId, string remark, decimal amount)
        {
            W82RetMsg retMsg = new W82RetMsg();
            try
            {
                using (MSsqlSource db = Global.conn)
                {
                    // The transaction is opened before the parameters are set, so the procedure
                    // runs inside it and its effect can still be undone when @state is not 0.
                    db.BeginTransaction();
                    db.CommandText = "pr_lqb_inout_flow";
                    db.CommandType = CommandType.StoredProcedure;
                    // @returns is sized to 100 characters, so longer text from the procedure is
                    // truncated.
                    db.addParameter("@returns", "", SqlDbType.NVarChar, ParameterDirection.Output, 100);
                    db.addParameter("@state", "", SqlDbType.Int, ParameterDirection.Output);
                    db.addParameter("@branch_no", branchNo, SqlDbType.VarChar, ParameterDirection.Input);
                    db.addParameter("@card_id", cardId, SqlDbType.VarChar, ParameterDirection.Input);
                    db.addParameter("@trans_no", trans_no, SqlDbType.VarChar, ParameterDirection.Input);
                    db.addParameter("@inout_amt", amount, SqlDbType.VarChar, ParameterDirection.Input);
                    db.addParameter("@lqb_pass", lqb_pass, SqlDbType.VarChar, ParameterDirection.Input);
                    db.addParameter("@remark", remark, SqlDbType.VarChar, ParameterDirection.Input);
                    db.ExecuteNonQuery(false);
                    // The cast to int assumes @state was set to a non-null integer. A null output
                    // raises an exception, which the catch block reports as State false.
                    if ((int)db.getParameter("@state") == 0)
                    {
                        retMsg.State = true;
                        db.CommitTransaction();
                    }
                    else
                    {
                        retMsg.State = false;
                        db.RollBackTransaction();
                    }
                    // The message is read after the commit or the rollback, so it is returned
                    // whichever way the card update went.
                    retMsg.Msg = db.getParameter("@returns").ToString();
                }
            }
            catch (Exception err)
            {
                retMsg.Msg = "会员卡付款或充值发生异常,错误信息:" + err.Message;
                retMsg.State = false;
            }
            return retMsg;
        }

        /// <summary>
        /// Reads the client's address from the current WCF operation context, so it only works
        /// while a service call is running. If the endpoint property is absent, the as-cast yields
        /// null and the Address access throws.
        /// </summary>
        string remoteIp
        {
            get
            {
                RemoteEndpointMessageProperty property = OperationContext.Current.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                return property.Address;
            }
        }

        #region 支付宝

        public W82CancelResult Alipay2CancelOrder(string orderid)
        {
            return null;
        }

        /// <summary>
        /// The caller's sheet number goes in the first slot of CommonPay.Refund, and the trade
        /// number goes in the fourth. The second and third slots are null.
        /// </summary>
        public virtual W82RefundResult Alipay2RefundOrder(string trandNo, string sheetNo, decimal amount)
        {
            CommonPay c = new CommonPay();
            return c.Refund(sheetNo, null, null, trandNo, amount);
        }

        /// <summary>
        /// Returns the bytes produced for a query, and an empty array instead of null when anything
        /// throws, so callers can always check Length.
        /// </summary>
        public virtual byte[] GenerateCsvBySql(string sql, string key, int cacheMinutes)
        {
            byte[] Outdata = null;
            try
            {
                // A query starting with this exact coupon select text gets the text of one fixed
                // ticket, encoded with Encoding.Default, which is the system code page on .NET
                // Framework. Every other query goes to TigerHandler.GenerateDbfBySql with its
                // cache key and lifetime.
                if (sql.StartsWith("select a.coupon_no,b.coupon_name,b.coupon_describe,a.begin_date,a.end_date"))
                {
                    ticket ti = new ticket()
                    {
                        ticket_no = "ED880210001",
                        ticket_name = "测试电子券",
                        begin_time = "0000",
                        begin_date = DateTime.Now,
                        end_date = DateTime.Now.AddDays(1),
                        cash_amt = "10.00",
                        need_amt = "5.00",
                        describe = "是否正常",
                        dsct_flag = 0,
                        dsct_rate = "1",
                        end_time = "2359",
                        reuse = 1,
                        status = 1,
                        limit_week = "周一"
                    };
                    Outdata = Encoding.Default.GetBytes(ti.ToString());
                }
                else
                {
                    Outdata = TigerHandler.GenerateDbfBySql(sql, key, cacheMinutes);
                }
            }
            catch (Exception)
            {

                Outdata = new byte[] { };
            }
            return Outdata;
        }

        public virtual W82RefundResult Alipay2RefundOrder2(string alypayTradeNo, string tigerPaySheetNo, string tigerRefundSheetNo, decimal amount)
        {
            return new W82RefundResult { State = 0, Desc = "接口没有实现,请联系服务商" };
        }

        /// <summary>
        /// Queries by sheet number alone, with the trade number slots left empty.
        /// </summary>
        public WPayResult Alipay2QueryOrder(string sheet_no)
        {
            CommonPay c = new CommonPay();
            return c.Query("阿里", "", "", sheet_no);
        }

        public WPayResult YunPayQueryOrder(string sheetNo, string payTime, string[] otherParameters)
        {
            CommonPay c = new CommonPay();
            return c.Query("云闪付", "", "", sheetNo);
        }


        /// <summary>
        /// Resolves the terminal's "阿里" channel before submitting, so a terminal without that
        /// channel setting gets whatever ChannelSettings returns for a missing entry.
        /// </summary>
        public WPayResult Alipay2SubmitOrderAndPay(string sheetNo, string subject, decimal amount, string userBarcode, string cashierNo, string branchNo, string terminalID, string itemString)
        {
            PayChannel channel = GetTerminalChannel(terminalID,"阿里");
            CommonPay c = new CommonPay();
            return c.SubmitPay("阿里", channel, remoteIp, sheetNo, subject, amount, userBarcode, branchNo, terminalID, itemString);
        }

        #endregion

        #region 微信

        public virtual W82RefundResult Wechat1RefundOrder(string trandNo, string sheetNo, decimal amount)
        {
            return new W82RefundResult { State = 0, Desc = "未实现退款接口" };
        }

        /// <summary>
        /// Unlike the first WeChat refund overload, this one passes the refund sheet number first
        /// and the original pay sheet number second, plus both the refund amount and the full sheet
        /// amount, which allows a partial refund against the original sheet.
        /// </summary>
        public virtual W82RefundResult Wechat1RefundOrder2(string wechatTradeNo, string tigerPaySheetNo, string tigerRefundSheetNo, decimal sheetAmount, decimal refundAmount)
        {
            CommonPay c = new CommonPay();
            return c.Refund(tigerRefundSheetNo, tigerPaySheetNo, "", wechatTradeNo, refundAmount, sheetAmount);
        }

        public W82CancelResult Wechat1CancelOrder(string trandNo, string sheetNo)
        {
            return null;
        }

        public virtual WPayResult Wechat3SubmitOrderAndPay(string sheetNo, string subject, decimal amount, string userBarcode, string branchNo, string terminalID, string itemInfo)
        {
            CommonPay c = new CommonPay();
            PayChannel channel = GetTerminalChannel(terminalID, "微信");
            return c.SubmitPay("微信", channel, remoteIp, sheetNo, subject, amount, userBarcode, branchNo, terminalID, itemInfo);
        }

        public virtual WPayResult Wechat1SubmitOrderAndPay(string sheetNo, string subject, decimal amount, string userBarcode, string branchNo, string terminalID)
        {
            CommonPay c = new CommonPay();
            PayChannel channel = GetTerminalChannel(terminalID, "微信");
            return c.SubmitPay("微信", channel, remoteIp, sheetNo, subject, amount, userBarcode, branchNo, terminalID, "");
        }

        /// <summary>
        /// otherParameters must hold at least two elements, because element 1 is passed on as the
        /// item information. A shorter array throws IndexOutOfRangeException.
        /// </summary>
        public virtual WPayResult Wechat2SubmitOrderAndPay(string sheetNo, string subject, decimal amount, string userBarcode, string branchNo, string terminalID, string[] otherParameters)
        {
            CommonPay c = new CommonPay();
            PayChannel channel = GetTerminalChannel(terminalID, "微信");
            return c.SubmitPay("微信", channel, remoteIp, sheetNo, subject, amount, userBarcode, branchNo, terminalID, otherParameters[1]);
        }

        /// <summary>
        /// The trade number and the sheet number are both passed, and the third slot is null rather
        /// than empty.
        /// </summary>
        public WPayResult Wechat1QueryOrder(string trandNo, string sheetNo)
        {
            CommonPay c = new CommonPay();
            return c.Query("微信", trandNo, null, sheetNo);
        }

        /// <summary>
        /// Only the two sheet numbers reach CommonPay.QueryRefund. The two WeChat trade numbers are
        /// accepted but not used.
        /// </summary>
        public WPayResult Wechat1QueryRefundOrder(string wechatRefundTrandNo, string wechatTrandNo, string tigerPaySheetNO, string tigerRefundSheetNo)
        {
            CommonPay c = new CommonPay();
            return c.QueryRefund(tigerRefundSheetNo, tigerPaySheetNO);
        }

        /// <summary>
        /// Delegates to TigerHandler.GetOrder with the fixed second argument 1.
        /// </summary>
        public static string GetSheetNo(string sheetNo)
        {
            return TigerHandler.GetOrder(sheetNo, 1);
        }

        #endregion


        #region 余额

        public virtual string GetMiddleWareVersionNo()
        {
            return "5.1.24208.1";
        }

        public string GetOtherAction(string content, string par1, string par2)
        {
            return "0";
        }

        public string CheckFilesInfo(string content, string par1, string par2)
        {
            return "0";
        }


        /// <summary>
        /// 选择可用的店铺券
        /// </summary>
        /// <param name="branchNo">门店编号</param>
        /// <param name="vipNo">券号</param>
        /// <param name="itemStr">商品列表</param>
        /// <returns></returns>
        public W82NewRetMsg DZQGetdzqCalc(string branchNo, string vipNo, string itemStr)
        {

            // Picks the usable shop coupons for a sale. The item list is written to
            // temp_sale_detail_ticket under a new sheet number, and pr_choose_ticket is then run
            // against that sheet. Nothing here catches exceptions, so bad JSON or a database error
            // reaches the caller as a fault.
            W82NewRetMsg result = new W82NewRetMsg();
            if (string.IsNullOrEmpty(itemStr))
            {
                result = new W82NewRetMsg { State = false, Message = "没有传入销售商品信息" };
            }
            else
            {
                // JArray.Parse throws unless itemStr is a JSON array. Each element is read by the
                // keys ItemNo, SourcePrice, salePrice, saleQty and specType, and the casing of
                // those keys matters.
                JArray jsonData = JArray.Parse(itemStr);
                // A coupon number scanned with the "^ED" prefix loses its first three characters,
                // so "^ED12345" becomes "12345". A null vipNo throws a NullReferenceException
                // here.
                vipNo = vipNo.StartsWith("^ED") ? vipNo.Remove(0, 3) : vipNo;

                using (MSsqlSource db = Global.conn)
                {
                    // The "N" format gives 32 hex digits without hyphens. This number links the
                    // inserted rows to the pr_choose_ticket call below.
                    string sheetNo = Guid.NewGuid().ToString("N");
                    // Each item is inserted as its own statement, all with the same sheet number.
                    // An empty array inserts nothing and still calls the procedure.
                    foreach (JToken c in jsonData)
                    {
                        db.CommandText = "insert into temp_sale_detail_ticket(sheet_no, item_no, source_price, sale_price, sale_qty, spec_type) values(@sheet_no, @item_no, @source_price, @sale_price, @sale_qty, @spec_type)";
                        db.addParameter("@sheet_no", sheetNo, SqlDbType.VarChar, ParameterDirection.Input);
                        db.addParameter("@item_no", CommonHandler.JsonString(c, "ItemNo"), SqlDbType.VarChar, ParameterDirection.Input);
                        db.addParameter("@source_price", CommonHandler.JsonString(c, "SourcePrice"), SqlDbType.VarChar, ParameterDirection.Input);
                        db.addParameter("@sale_price", CommonHandler.JsonString(c, "salePrice"), SqlDbType.VarChar, ParameterDirection.Input);
                        db.addParameter("@sale_qty", CommonHandler.JsonString(c, "saleQty"), SqlDbType.VarChar, ParameterDirection.Input);
                        db.addParameter("@spec_type", CommonHandler.JsonString(c, "specType"), SqlDbType.VarChar, ParameterDirection.Input);
                        db.ExecuteNonQuery(false);
                    }
                    // The command type is switched to StoredProcedure only after the inserts, so
                    // the inserts run with whatever type the source had on entry.
                    db.CommandText = "pr_choose_ticket";
                    db.CommandType = CommandType.StoredProcedure;
                    db.addParameter("@sale_sheet_no", sheetNo, SqlDbType.VarChar, ParameterDirection.Input);
                    db.addParameter("@ticket_no", vipNo, SqlDbType.VarChar, ParameterDirection.Input);

                    // Each returned coupon becomes one line of eight tab-separated fields: name,
                    // number, start date, expiry date, discount flag, discount amount, real amount
                    // and a constant 1. Every field, the last one included, ends with a tab before
                    // the line break.
                    StringBuilder sb = new StringBuilder();
                    using (IDataReader reader = db.ExecuteReader(false))
                    {
                        while (reader.Read())
                        {
                            sb.Append(reader.GetReaderString("ticket_name") + "\t");
                            sb.Append(reader.GetReaderString("ticket_no") + "\t");
                            sb.Append(reader.GetReaderString("start_date") + "\t");
                            sb.Append(reader.GetReaderString("expire_date") + "\t");
                            sb.Append(reader.GetReaderString("discount_flag") + "\t");
                            sb.Append(reader.GetReaderString("discount_amt") + "\t");
                            sb.Append(reader.GetReaderString("real_amt") + "\t");
                            sb.Append("1\t");
                            sb.AppendLine();
                        }
                    }
                    // State is true even when no coupon rows come back, in which case RetValue is
                    // an empty string.
                    result = new W82NewRetMsg { State = true, Message = "获取成功！", RetValue = sb.ToString() };

                }
            }
            return result;
        }

        public W82RetMsg DZQUsedzqCalc(string branchNo, string flowNo, string dzqNo)
        {
            return new W82RetMsg { State = true, Msg = "使用成功" };
        }

        #endregion


        /// <summary>
        /// Returns the same JSON object, state true with message "获取成功", whatever arguments are
        /// passed.
        /// </summary>
        public virtual string TigerActionBackJson(string type, string par1, string par2, string par3, string par4, string par5, string par6, string par7, byte[] par8, byte[] par9)
        {
            JObject result = new JObject();
            result.Add("state", true);
            result.Add("message", "获取成功");
            return result.ToString();
        }

        /// <summary>
        /// The string and byte variants both build their result from TigerActionBackJson, so all
        /// three return the same content.
        /// </summary>
        public virtual string TigerActionBackStr(string type, string par1, string par2, string par3, string par4, string par5, string par6, string par7, byte[] par8, byte[] par9)
        {
            return TigerActionBackJson(type, par1, par2, par3, par4, par5, par6, par7, par8, par9);
        }

        /// <summary>
        /// UTF-8 is used here, while GenerateCsvBySql uses Encoding.Default.
        /// </summary>
        public virtual byte[] TigerActionBackByte(string type, string par1, string par2, string par3, string par4, string par5, string par6, string par7, byte[] par8, byte[] par9)
        {
            return Encoding.UTF8.GetBytes(TigerActionBackJson(type, par1, par2, par3, par4, par5, par6, par7, par8, par9));
        }

        /// <summary>
        /// The channel is looked up under "云闪付" while "tigerPay" is the name passed to SubmitPay.
        /// otherParameters is not used.
        /// </summary>
        public WPayResult TigerPaySubmitOrderAndPay(string sheetNo, string subject, decimal amount, string userBarcode, string branchNo, string cashierNo, string terminalID, string itemString, string[] otherParameters)
        {
            CommonPay c = new CommonPay();
            PayChannel channel = GetTerminalChannel(terminalID, "云闪付");
            return c.SubmitPay("tigerPay", channel,remoteIp, sheetNo, subject, amount, userBarcode, branchNo, terminalID, itemString);
        }

        public W82RefundResult TigerPayRefundOrder(string trandNo, string sheetNo, decimal amount, string[] otherParameters)
        {
            CommonPay c = new CommonPay();
            // The first refund slot receives a new 32-hex-digit GUID on each call, so two calls
            // for the same sheet are sent with different numbers. The trade number argument is not
            // used.
            return c.Refund(Guid.NewGuid().ToString("N"),sheetNo,"","",amount);
        }

        public W82QueryResult TigerPayQueryRefundOrder(string trandNo, string sheetNo, string[] otherParameters)
        {
            CommonPay c = new CommonPay();
            WPayResult r = c.QueryRefund(null, sheetNo);
            // Copies the fields of the refund query result into the W82QueryResult shape this
            // method returns. Fields outside the six copied here are dropped.
            return new W82QueryResult { State = r.State, Code = r.Code, Desc = r.Desc, TradeNO = r.TradeNO, BuyerLogonID = r.BuyerLogonID, ExtendParams = r.ExtendParams };
        }

        public WPayResult TigerPayQueryOrder(string trandNo, string sheetNo, string[] otherParameters)
        {
            CommonPay c = new CommonPay();
            return c.Query("泰格", trandNo, "", sheetNo);
        }

        /// <summary>
        /// 翼支付下单并完成支付
        /// </summary>
        /// <param name="sheetNo">订单编号</param>
        /// <param name="subject">商品标题</param>
        /// <param name="amount">订单支付金额</param>
        /// <param name="userBarcode">付款码</param>
        /// <param name="cashierNo">操作员号</param>
        /// <param name="branchNo">门店编号</param>
        /// <param name="terminalID">机号</param>
        /// <returns></returns>
        public WPayResult BestPaySubmitOrderAndPay(string sheetNo, string subject, decimal amount, decimal attachAmount, string userBarcode, string cashierNo, string branchNo, string terminalID,string itemString)
        {
            // attachAmount and cashierNo are accepted but do not reach SubmitPay. Only amount is
            // charged.
            CommonPay c = new CommonPay();
            PayChannel channel = GetTerminalChannel(terminalID, "翼支付");
            return c.SubmitPay("翼支付", channel, remoteIp, sheetNo, subject, amount, userBarcode, branchNo, terminalID, itemString);
        }

        public WPayResult YunPaySubmitOrderAndPay(string sheetNO, string subject, decimal sheetAmt, string userBarCode, string branchNo, string terminalID, string payTime, string[] otherParameters)
        {
            CommonPay c = new CommonPay();
            PayChannel channel = GetTerminalChannel(terminalID, "云闪付");
            // As in Wechat2SubmitOrderAndPay, otherParameters needs at least two elements, because
            // element 1 is sent as the item information. payTime is not used.
            return c.SubmitPay("云闪付", channel, remoteIp, sheetNO, subject, sheetAmt, userBarCode, branchNo, terminalID, otherParameters[1]);
        }

        public WPayResult BestPayQueryOrder(string sheetNo)
        {
            CommonPay c = new CommonPay();
            return c.Query("翼支付", "", "", sheetNo);
        }

        /// <summary>
        /// sheetNo may carry a refund number after a '^'. "W202109160001^ABC" splits into the sheet
        /// "W202109160001" and the refund number "ABC", and any text after a second '^' is ignored.
        /// A null sheetNo throws on Contains.
        /// </summary>
        public W82RefundResult BestPayRefundOrder(string sheetNo, decimal orderAmount)
        {
            //eg:sheetno=W202109160001^mkyOrderNo
            string mkyOrderNo = "";
            if (sheetNo.Contains("^")) {
                mkyOrderNo = sheetNo.Split('^')[1];
                sheetNo = sheetNo.Split('^')[0];
            }
            CommonPay c = new CommonPay();
            // Without a supplied refund number, or when the part after '^' is empty, a new
            // 32-hex-digit GUID is used instead, so CommonPay.Refund never receives an empty one.
            if (string.IsNullOrEmpty(mkyOrderNo)) {
                mkyOrderNo = Guid.NewGuid().ToString("N");
            }
            return c.Refund(mkyOrderNo, sheetNo,"", "", orderAmount);
        }

        /// <summary>
        /// 翼支付冲正：全额退回
        /// </summary>
        public W82RefundResult BestPayReverseOrder(string sheetNo, decimal orderAmount)
        {
            // A reversal is handled as a refund of the full orderAmount with the same sheet-number
            // parsing.
            return BestPayRefundOrder(sheetNo, orderAmount);
        }
    }
}
