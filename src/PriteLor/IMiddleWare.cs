using System;
using System.Dynamic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;

namespace PriteLor
{
    /// <summary>
    /// WCF中间件
    /// </summary>
    [ServiceContract(ConfigurationName = "MiddleWare")]
    interface IMiddleWare
    {

        #region 电子券
        /// <summary>
        /// 获取电子券
        /// </summary>
        /// <param name="branchNo">门店号</param>
        /// <param name="vipNo">会员号</param>
        /// <param name="itemStr">商品信息</param>
        /// <returns>电子券计算结果</returns>
        [OperationContract]
        W82NewRetMsg DZQGetdzqCalc(string branchNo, string vipNo, string itemStr);

        /// <summary>
        /// 废券
        /// </summary>
        /// <param name="branchNo">门店号</param>
        /// <param name="flowNo">流水号</param>
        /// <param name="dzqNo">电子券号</param>
        /// <returns>废券结果</returns>
        [OperationContract]
        W82RetMsg DZQUsedzqCalc(string branchNo, string flowNo, string dzqNo);
        /// <summary>
        /// 立减返
        /// </summary>
        /// <param name="branchNo">门店号</param>
        /// <param name="payString">支付参数</param>
        /// <param name="saleString">小票信息</param>
        /// <param name="vipNo">会员号</param>
        /// <returns>立减返结果</returns>
        [OperationContract]
        W82NewRetMsg DZQCreateCalc(string branchNo, string payString, string saleString, string vipNo);

        #endregion

        #region 支付宝
        /// <summary>
        /// 支付宝2撤单
        /// </summary>
        /// <param name="orderid">订单号</param>
        [OperationContract]
        W82CancelResult Alipay2CancelOrder(string orderid);

        /// <summary>
        /// 支付宝2查询订单
        /// 用于当面付查询订单
        /// </summary>
        /// <param name="sheet_no">小票号</param>
        /// <returns>支付宝查询结果</returns>
        [OperationContract]
        WPayResult Alipay2QueryOrder(string sheet_no);
        /// <summary>
        /// 支付宝2提交订单并支付
        /// 当面付
        /// </summary>
        /// <param name="sheetNo">小票号</param>
        /// <param name="subject">订单标题</param>
        /// <param name="amount">金额</param>
        /// <param name="userBarcode">付款码</param>
        /// <param name="cashierNo">收银员编号</param>
        /// <param name="branchNo">门店编号</param>
        /// <param name="terminalID">机号</param>
        /// <param name="itemString">SKU明细</param>
        /// <returns>支付宝2支付返回结果</returns>
        [OperationContract]
        WPayResult Alipay2SubmitOrderAndPay(string sheetNo, string subject, decimal amount, string userBarcode, string cashierNo, string branchNo, string terminalID, string itemString);

        #endregion

        #region 翼支付

        /// <summary>
        /// 翼支付2授权码支付
        /// </summary>
        /// <param name="sheetNo">我方小票</param>
        /// <param name="subject">交易标题</param>
        /// <param name="amount">交易金额</param>
        /// <param name="attachAmount">附加项金额</param>
        /// <param name="userBarcode">付款码</param>
        /// <param name="cashierNo">收银员</param>
        /// <param name="branchNo">门店号</param>
        /// <param name="terminalID">机器号</param>
        /// <param name="itemString">商品明细</param>
        [OperationContract]
        WPayResult BestPaySubmitOrderAndPay(string sheetNo, string subject, decimal amount, decimal attachAmount, string userBarcode, string cashierNo, string branchNo, string terminalID, string itemString);


        /// <summary>
        /// 翼支付2查询订单
        /// </summary>
        /// <param name="sheetNo">小票号</param>
        [OperationContract]
        WPayResult BestPayQueryOrder(string sheetNo);

        /// <summary>
        /// 翼支付2退款
        /// </summary>
        [OperationContract]
        W82RefundResult BestPayRefundOrder(string sheetNo, decimal orderAmount);

        /// <summary>
        /// 翼支付反向
        /// </summary>
        [OperationContract]
        W82RefundResult BestPayReverseOrder(string sheetNo, decimal orderAmount);

        #endregion

        #region 微信(有不少同名同参数的函数，因此需要添加一个版本号，如1，2，3...)

        /// <summary>
        /// 微信1撤单
        /// </summary>
        /// <param name="trandNo">第三方订单号，优先级高于“忒老虎系统小票号”</param>
        /// <param name="sheetNo">忒老虎系统小票号</param>
        [OperationContract]
        W82CancelResult Wechat1CancelOrder(string trandNo, string sheetNo);

        /// <summary>
        /// 支付宝2退货接口（tigerRefundSheetNo作为退款单的唯一键）
        /// </summary>
        /// <param name="alypayTradeNo">第三方订单号</param>
        /// <param name="tigerPaySheetNo">忒老虎系统支付小票号</param>
        /// <param name="tigerRefundSheetNo">忒老虎系统退款小票号</param>
        /// <param name="amount">退货金额</param>
        /// <returns>退货结果</returns>
        [OperationContract]
        W82RefundResult Alipay2RefundOrder2(string alypayTradeNo, string tigerPaySheetNo, string tigerRefundSheetNo, decimal amount);

        /// <summary>
        /// 支付宝2退货接口
        /// </summary>
        /// <param name="trandNo">第三方订单号，优先级高于“忒老虎系统小票号”</param>
        /// <param name="sheetNo">忒老虎系统小票号</param>
        /// <param name="amount">退货金额</param>
        [OperationContract]
        W82RefundResult Alipay2RefundOrder(string trandNo, string sheetNo, decimal amount);

        ///<summary>
        ///中间件获取版本号(服务器编号)
        /// </summary>
        [OperationContract]
        string GetMiddleWareVersionNo();

        /// <summary>
        /// 微信1同步订单状态
        /// </summary>
        /// <param name="trandNo">第三方订单号，优先级高于“忒老虎系统小票号”</param>
        /// <param name="sheetNo">忒老虎系统小票号</param>
        [OperationContract]
        WPayResult Wechat1QueryOrder(string trandNo, string sheetNo);

        /// <summary>
        /// 微信1支付接口
        /// </summary>
        /// <param name="sheetNo">小票单据号</param>
        /// <param name="subject">商品标题</param>
        /// <param name="amount">交易金额</param>
        /// <param name="userBarcode">扫描付款码</param>
        /// <param name="branchNo">门店号</param>
        /// <param name="terminalID">机号</param>
        /// <returns>微信1支付结果</returns>
        [OperationContract]
        WPayResult Wechat1SubmitOrderAndPay(string sheetNo, string subject, decimal amount, string userBarcode,
            string branchNo, string terminalID);
        /// <summary>
        /// 微信2支付接口
        /// </summary>
        /// <param name="sheetNo">小票单据号</param>
        /// <param name="subject">商品标题</param>
        /// <param name="amount">交易金额</param>
        /// <param name="userBarcode">扫描付款码</param>
        /// <param name="branchNo">门店号</param>
        /// <param name="terminalID">机号</param>
        /// <param name="otherParameters">其他参数，通过数组传入，下标0表示收银员编号，下标1表示商品清单分离文本</param>
        /// <returns>微信2支付结果</returns>
        [OperationContract]
        WPayResult Wechat2SubmitOrderAndPay(string sheetNo, string subject, decimal amount, string userBarcode,
            string branchNo, string terminalID, string[] otherParameters);
        /// <summary>
        /// 微信3支付接口
        /// </summary>
        /// <param name="sheetNo">小票单据号</param>
        /// <param name="subject">商品标题</param>
        /// <param name="amount">交易金额</param>
        /// <param name="userBarcode">扫描付款码</param>
        /// <param name="branchNo">门店号</param>
        /// <param name="terminalID">机号</param>
        /// <param name="itemInfo">商品信息</param>
        /// <returns>微信3支付结果</returns>
        [OperationContract]
        WPayResult Wechat3SubmitOrderAndPay(string sheetNo, string subject, decimal amount, string userBarcode,
            string branchNo, string terminalID, string itemInfo);

        #endregion

        #region 商品
        /// <summary>
        /// 通过PLU获取SKU信息
        /// </summary>
        /// <param name="guid">后台唯一表识</param>
        /// <param name="itemNo">商品编码</param>
        [OperationContract]
        W82NewRetMsg GetItemPlu(string guid, string itemNo);

        #endregion

        #region 公共接口
        /// <summary>
        /// 通用操作
        /// </summary>
        [OperationContract]
        string GetOtherAction(string content, string par1, string par2);

        /// <summary>
        /// 通过sql生成csv文件
        /// </summary>
        /// <param name="sql">查询sql</param>
        /// <param name="key">注意生成的byte无后缀名.csv，需自行添加</param>
        [OperationContract]
        byte[] GenerateCsvBySql(string sql, string key, int cacheMinutes);

        /// <summary>
        /// 获取指定路径下文件的基本信息，文件名，更新时间等等
        /// </summary>
        /// <returns>json字符串</returns>
        [OperationContract]
        string CheckFilesInfo(string content, string par1, string par2);

        /// <summary>
        /// 获取卡信息
        /// </summary>
        [OperationContract]
        W82Cardinfo GetCardInfo(string branchNo, string terminalNo, string cardId);

        /// <summary>
        /// 门店储值卡消费
        /// </summary>
        [OperationContract]
        W82RetMsg PayOrTopUP(string branchNo, string terminalNo, string trans_no, string lqb_pass, string cardId, string remark, decimal amount);


        #endregion


        /// <summary>
        /// 微信1查询退货单支付结果
        /// </summary>
        /// <param name="wechatRefundTrandNo">第三方退款单号</param>
        /// <param name="wechatTrandNo">第三方订单号</param>
        /// <param name="tigerPaySheetNO">忒老虎系统支付小票号</param>
        /// <param name="tigerRefundSheetNo">忒老虎系统退款小票号</param>
        /// <returns>退货同步结果</returns>

        [OperationContract]
        WPayResult Wechat1QueryRefundOrder(string wechatRefundTrandNo,string wechatTrandNo, string tigerPaySheetNO, string tigerRefundSheetNo);

        /// <summary>
        /// 微信退货接口
        /// </summary>
        /// <param name="trandNo">第三方订单号，优先级高于“忒老虎系统小票号”</param>
        /// <param name="sheetNo">忒老虎系统小票号</param>
        /// <param name="amount">退货金额</param>
        [OperationContract]
        W82RefundResult Wechat1RefundOrder(string trandNo, string sheetNo, decimal amount);
        /// <summary>
        /// 微信退货接口
        /// </summary>
        /// <param name="wechatTradeNo">第三方订单号</param>
        /// <param name="tigerPaySheetNo">忒老虎系统支付小票号</param>
        /// <param name="tigerRefundSheetNo">忒老虎系统退款小票号</param>
        /// <param name="sheetAmount">小票金额</param>
        /// <param name="refundAmount">退货金额</param>
        [OperationContract]
        W82RefundResult Wechat1RefundOrder2(string wechatTradeNo, string tigerPaySheetNo, string tigerRefundSheetNo, decimal sheetAmount, decimal refundAmount);

        /// <summary>
        /// 云闪付支付
        /// </summary>
        /// <param name="otherParameters">其他参数，通过数组传入，下标0表示收银员编号，下标1表示商品清单分离文本</param>
        [OperationContract]
        WPayResult YunPaySubmitOrderAndPay(string sheetNO, string subject, decimal sheetAmt, string userBarCode, string branchNo, string terminalID, string payTime, string[] otherParameters);

        /// <summary>
        /// 查询云闪付订单
        /// </summary>
        /// <param name="sheetNo">忒老虎系统小票号</param>
        /// <param name="payTime">忒老虎小票日期，格式：yyyy-MM-dd HH:mm:ss</param>
        [OperationContract]
        WPayResult YunPayQueryOrder(string sheetNo, string payTime, string[] otherParameters);

        /// <summary>
        /// 扩展操作，返回字节流
        /// </summary>
        [OperationContract]
        byte[] TigerActionBackByte(string type, string par1, string par2, string par3, string par4, string par5, string par6, string par7, byte[] par8, byte[] par9);

        /// <summary>
        /// 扩展操作，返回字符串
        /// </summary>
        [OperationContract]
        string TigerActionBackStr(string type, string par1, string par2, string par3, string par4, string par5, string par6, string par7, byte[] par8, byte[] par9);

        /// <summary>
        /// 扩展操作，返回json字符串
        /// </summary>
        [OperationContract]
        string TigerActionBackJson(string type, string par1, string par2, string par3, string par4, string par5, string par6, string par7, byte[] par8, byte[] par9);

        /// <summary>
        /// 通用支付
        /// </summary>
        [OperationContract]
        WPayResult TigerPaySubmitOrderAndPay(string sheetNo, string subject, decimal amount, string userBarcode, string branchNo, string cashierNo, string terminalID, string itemString, string[] otherParameters);

        /// <summary>
        /// 通用退款（原单退）
        /// </summary>
        [OperationContract]
        W82RefundResult TigerPayRefundOrder(string trandNo, string sheetNo, decimal amount, string[] otherParameters);

        /// <summary>
        /// 通用查询退款
        /// </summary>
        [OperationContract]
        W82QueryResult TigerPayQueryRefundOrder(string trandNo, string sheetNo, string[] otherParameters);

        /// <summary>
        /// 通用查询单据
        /// </summary>
        [OperationContract]
        WPayResult TigerPayQueryOrder(string trandNo, string sheetNo, string[] otherParameters);
    }

    /// <summary>
    /// WCF中间件web扩展
    /// </summary>
    [ServiceContract(ConfigurationName = "MiddleWareWeb")]
    interface IMiddleWareWeb
    {
        /// <summary>
        /// 打开状态
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "OpenState", RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        bool OpenState();
    }


    #region 信息类

    /// <summary>
    /// Only [DataMember] fields cross the wire, and their field names are the wire names. Renaming
    /// a field or the type breaks existing clients.
    /// </summary>
    [DataContract]
    public struct W82Cardinfo
    {
        [DataMember]
        public string CardID;
        [DataMember]
        public string VipName;
        [DataMember]
        public string MobileNo;
        /// <summary>
        /// The name CurrAmont is part of the contract and must stay as spelled.
        /// </summary>
        [DataMember]
        public decimal CurrAmont;
        [DataMember]
        public decimal LjAmount;
        [DataMember]
        public decimal CrAmount;
        [DataMember]
        public decimal JlAmount;
        //零钱包密码只在服务端校验(PayOrTopUP), 不发给终端
        public string LqbPass;
        /// <summary>
        /// Because this is a struct, a default value reaches clients as State false and null
        /// strings, never as null.
        /// </summary>
        [DataMember]
        public bool State;
        [DataMember]
        public string Message;
    }
    /// <summary>
    /// This type uses Msg, while W82NewRetMsg uses Message. Clients bind to each name separately.
    /// </summary>
    [DataContract]
    public struct W82RetMsg
    {
        [DataMember]
        public bool State;
        [DataMember]
        public string Msg;
    }

    /// <summary>
    /// RetValue carries the operation's payload as a string, e.g. the coupon calculation result
    /// from DZQGetdzqCalc.
    /// </summary>
    [DataContract]
    public struct W82NewRetMsg
    {
        [DataMember]
        public bool State;
        [DataMember]
        public string Message;
        [DataMember]
        public string RetValue;
    }

    /// <summary>
    /// State is an Int32 here, not a bool as in W82RetMsg. A default value has State 0.
    /// </summary>
    [DataContract]
    public struct W82PartialOrderResult
    {
        [DataMember]
        public Int32 State;
        [DataMember]
        public String Code;
        [DataMember]
        public String Desc;
        [DataMember]
        public String Qrcode;
        [DataMember]
        public String PictureURL;
        [DataMember]
        public Byte[] PictureStream;
        [DataMember]
        public string TradeNO;
    }

    /// <summary>
    /// Same members as W82RefundResult and WPayResult, but each is its own data contract. Merging
    /// them would change the contract names clients see.
    /// </summary>
    [DataContract]
    public struct W82QueryResult
    {
        [DataMember]
        public Int32 State;
        [DataMember]
        public String Code;
        [DataMember]
        public String Desc;
        [DataMember]
        public String TradeNO;
        [DataMember]
        public String BuyerLogonID;
        [DataMember]
        public String ExtendParams;
    }

    /// <summary>
    /// Shape must stay in step with what refund callers read. A default value gives State 0 and
    /// null strings.
    /// </summary>
    [DataContract]
    public struct W82RefundResult
    {
        [DataMember]
        public Int32 State;
        [DataMember]
        public String Code;
        [DataMember]
        public String Desc;
        [DataMember]
        public String TradeNO;
        [DataMember]
        public String BuyerLogonID;
        [DataMember]
        public String ExtendParams;
    }

    /// <summary>
    /// Returned by all the pay and query operations. A default value gives State 0 and null
    /// strings.
    /// </summary>
    [DataContract]
    public struct WPayResult
    {
        [DataMember]
        public Int32 State;
        [DataMember]
        public String Code;
        [DataMember]
        public String Desc;
        [DataMember]
        public String TradeNO;
        [DataMember]
        public String BuyerLogonID;
        [DataMember]
        public String ExtendParams;
    }

    #endregion
}
