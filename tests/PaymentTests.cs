/*
 * Pays, queries and refunds sheets through the service's payment entry points and checks State and
 * other fields of each answer. Each test first pays a fresh sheet through Wechat3Pay or another
 * SubmitOrderAndPay call. The later query and refund calls then act on that sheet or on the
 * TradeNO its payment returned. Amounts go in as decimals such as 12.50 and are read back from the
 * JSON in ExtendParams as strings such as "12.5". One test also reads the dated log file to find
 * the line written for a payment.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

[Collection("service")]
public class PaymentTests
{
    /// <summary>
    /// The sheet number is "S" plus twelve hex digits of a new GUID, so each one is new; paying a
    /// sheet a second time is refused.
    /// </summary>
    private static string NewSheet()
    {
        return "S" + Guid.NewGuid().ToString("N").Substring(0, 12);
    }

    /// <summary>
    /// Barcode, branch and terminal are fixed. The subject defaults to non-empty text because an
    /// empty subject is refused.
    /// </summary>
    private static XElement Wechat3Pay(string sheet, decimal amount, string subject = "测试商品")
    {
        return Soap.Call("Wechat3SubmitOrderAndPay", "sheetNo", sheet, "subject", subject, "amount", amount, "userBarcode", "134567890123456789", "branchNo", "0001", "terminalID", "T01", "itemInfo", "");
    }

    [Fact]
    public void EachBarcodePaymentPaysItsSheet()
    {
        // There is one new sheet per entry point. Each call uses the parameter names and extra
        // fields that its entry point expects, such as sheetNO, sheetAmt and payTime for YunPay.
        string[] sheets = Enumerable.Range(0, 7).Select(i => NewSheet()).ToArray();
        string[] others = { "1001", "[{\"ItemNo\":\"1\"}]" };
        XElement[] results =
        {
            Wechat3Pay(sheets[0], 12.50m),
            Soap.Call("Alipay2SubmitOrderAndPay", "sheetNo", sheets[1], "subject", "s", "amount", 1m, "userBarcode", "28001", "cashierNo", "1001", "branchNo", "0001", "terminalID", "T01", "itemString", ""),
            Soap.Call("BestPaySubmitOrderAndPay", "sheetNo", sheets[2], "subject", "s", "amount", 2m, "attachAmount", 0m, "userBarcode", "51001", "cashierNo", "1001", "branchNo", "0001", "terminalID", "T01", "itemString", ""),
            Soap.Call("YunPaySubmitOrderAndPay", "sheetNO", sheets[3], "subject", "s", "sheetAmt", 3m, "userBarCode", "62001", "branchNo", "0001", "terminalID", "T01", "payTime", "2026-12-11 10:00:00", "otherParameters", others),
            Soap.Call("TigerPaySubmitOrderAndPay", "sheetNo", sheets[4], "subject", "s", "amount", 4m, "userBarcode", "62002", "branchNo", "0001", "cashierNo", "1001", "terminalID", "T01", "itemString", "", "otherParameters", others),
            Soap.Call("Wechat1SubmitOrderAndPay", "sheetNo", sheets[5], "subject", "s", "amount", 5m, "userBarcode", "13001", "branchNo", "0001", "terminalID", "T01"),
            Soap.Call("Wechat2SubmitOrderAndPay", "sheetNo", sheets[6], "subject", "s", "amount", 6m, "userBarcode", "13002", "branchNo", "0001", "terminalID", "T01", "otherParameters", others),
        };
        // In these answers, State "1" marks success and "0" marks failure.
        Assert.All(results, r => Assert.Equal("1", r.Get("State")));
        // Seven distinct, non-empty TradeNO values show that every payment received its own trade
        // number.
        Assert.Equal(7, results.Select(r => r.Get("TradeNO")).Where(t => t != "").Distinct().Count());
        // The log read here is the file named by today's date under Log in the start directory, so
        // the payment must have been logged there today.
        string log = File.ReadAllText(Path.Combine(ServiceFixture.StartDirectory, "Log", DateTime.Now.ToString("yyyyMMdd") + ".log"));
        Assert.Contains("开始提交微信支付,sheet_no:" + sheets[0], log);
    }

    [Fact]
    public void EachOrderQueryAnswersThePaidAmount()
    {
        string sheet = NewSheet();
        // 12.50 is paid once, and each query below must report it as PayFee "12.5", without the
        // trailing zero.
        Wechat3Pay(sheet, 12.50m);
        XElement[] results =
        {
            Soap.Call("Wechat1QueryOrder", "trandNo", "", "sheetNo", sheet),
            Soap.Call("Alipay2QueryOrder", "sheet_no", sheet),
            Soap.Call("BestPayQueryOrder", "sheetNo", sheet),
            Soap.Call("YunPayQueryOrder", "sheetNo", sheet, "payTime", ""),
            Soap.Call("TigerPayQueryOrder", "trandNo", "", "sheetNo", sheet),
        };
        Assert.All(results, r => Assert.Equal("1", r.Get("State")));
        Assert.All(results, r => Assert.Contains("\"PayFee\":\"12.5\"", r.Get("ExtendParams")));
    }

    [Fact]
    public void RefundsNeverExceedWhatWasPaid()
    {
        string sheet = NewSheet();
        string trade = Wechat3Pay(sheet, 12.50m).Get("TradeNO");
        XElement Refund(decimal amount) => Soap.Call("Wechat1RefundOrder2", "wechatTradeNo", trade, "tigerPaySheetNo", sheet, "tigerRefundSheetNo", NewSheet(), "sheetAmount", 12.50m, "refundAmount", amount);
        // Trace: 12.50 is paid and 5.00 refunded, which leaves 7.50, so the next refund of 10.00
        // is refused.
        XElement refunded = Refund(5.00m);
        Assert.Equal(new[] { "1", "SUCCESS" }, new[] { refunded.Get("State"), refunded.Get("Code") });
        Assert.Equal("0", Refund(10.00m).Get("State"));

        // The refund sheet follows the paid sheet, joined by '^'. If each of these calls reaches
        // the paid order, together with the 1 below and the 5.50 reversal they take 1 + 1 + 5.50 =
        // 7.50. That is exactly what the 5.00 refund left, and since only amounts above the
        // remainder are refused, each call still goes through.
        Assert.Equal("1", Soap.Call("BestPayRefundOrder", "sheetNo", sheet + "^" + NewSheet(), "orderAmount", 1m).Get("State"));
        Assert.Equal("1", Soap.Call("Alipay2RefundOrder", "trandNo", trade, "sheetNo", NewSheet(), "amount", 1m).Get("State"));
        Assert.Equal("1", Soap.Call("BestPayReverseOrder", "sheetNo", sheet, "orderAmount", 5.50m).Get("State"));
    }

    [Fact]
    public void RefundQueriesAnswerTheRecordedRefund()
    {
        string sheet = NewSheet(), refundSheet = NewSheet();
        string trade = Wechat3Pay(sheet, 12.50m).Get("TradeNO");
        // 2.50 is refunded by trade and sheet, then queried back as RefundFee "2.5".
        Assert.Equal("1", Soap.Call("TigerPayRefundOrder", "trandNo", trade, "sheetNo", sheet, "amount", 2.50m).Get("State"));
        XElement tiger = Soap.Call("TigerPayQueryRefundOrder", "trandNo", trade, "sheetNo", sheet);
        Assert.Equal("1", tiger.Get("State"));
        Assert.NotEmpty(tiger.Get("Code"));
        Assert.Contains("\"RefundFee\":\"2.5\"", tiger.Get("ExtendParams"));

        // A second refund of 1.00 uses its own refund sheet. The query names that refund sheet
        // together with the paid trade and sheet, and must report "1".
        Soap.Call("Wechat1RefundOrder2", "wechatTradeNo", trade, "tigerPaySheetNo", sheet, "tigerRefundSheetNo", refundSheet, "sheetAmount", 12.50m, "refundAmount", 1.00m);
        XElement wechat = Soap.Call("Wechat1QueryRefundOrder", "wechatRefundTrandNo", "", "wechatTrandNo", trade, "tigerPaySheetNO", sheet, "tigerRefundSheetNo", refundSheet);
        Assert.Equal("1", wechat.Get("State"));
        Assert.Contains("\"RefundFee\":\"1\"", wechat.Get("ExtendParams"));
    }

    [Fact]
    public void PaymentErrorPaths()
    {
        string sheet = NewSheet();
        Assert.Equal("1", Wechat3Pay(sheet, 1m).Get("State"));
        // Paying the same sheet again is refused.
        Assert.Equal("0", Wechat3Pay(sheet, 1m).Get("State"));
        Assert.Equal("支付失败，标题不能为空", Wechat3Pay(NewSheet(), 1m, "").Get("Desc"));
        // A sheet number that starts with '^' cannot be decoded and is refused before paying.
        Assert.Equal("支付失败，无法解码支付单据号", Wechat3Pay("^" + NewSheet(), 1m).Get("Desc"));

        XElement unknown = Soap.Call("Wechat1QueryOrder", "trandNo", "", "sheetNo", NewSheet());
        Assert.Equal("0", unknown.Get("State"));
        // A sheet that was never paid has no recorded payment, so the reported failure is in
        // getting the channel, not an unknown order.
        Assert.StartsWith("支付失败,获取通道发生异常", unknown.Get("Desc"));
        // An unknown trade number is refused. When both numbers are empty, the answer says so
        // instead.
        Assert.Equal("0", Soap.Call("Alipay2RefundOrder", "trandNo", "NOSUCHTRADE", "sheetNo", NewSheet(), "amount", 1m).Get("State"));
        Assert.Equal("交易单号不能全部为空", Soap.Call("Alipay2RefundOrder", "trandNo", "", "sheetNo", "", "amount", 1m).Get("Desc"));
        // This sheet was paid but never refunded, so its refund query fails.
        Assert.Equal("0", Soap.Call("TigerPayQueryRefundOrder", "trandNo", "", "sheetNo", sheet).Get("State"));
    }
}
