/*
 * Tests the service's card wallet, coupon and CSV export calls through Soap.Call and checks fields
 * of each answer. Tests that need data first pass their own insert statements to Db.Scalar. Those
 * rows are keyed by a fresh GUID fragment, so one test's rows do not collide with another's
 * lookups. The CSV test also deletes its rows again to show that the cached answer outlives them.
 * The class belongs to the xUnit collection "service", so its tests run one after another with the
 * other classes in that collection, not in parallel.
 */
using System;
using System.Text;
using System.Xml.Linq;
using Xunit;

[Collection("service")]
public class DataTests
{
    /// <summary>
    /// The card id is "C" plus the first ten hex digits of a new GUID, so each call makes a card
    /// that no other test uses. The password is always 123456, which the pay tests rely on. Name
    /// and mobile are pasted into the SQL text, so they must not contain a single quote.
    /// </summary>
    private static string NewCard(decimal balance, string name, string mobile)
    {
        string card = "C" + Guid.NewGuid().ToString("N").Substring(0, 10);
        Db.Scalar($"insert into lqb_card(card_id, curr_amt, lqb_pass, vip_name, mobile_no) values('{card}', {balance}, '123456', '{name}', '{mobile}')");
        return card;
    }

    private static XElement CardInfo(string card)
    {
        return Soap.Call("GetCardInfo", "branchNo", "0001", "terminalNo", "T01", "cardId", card);
    }

    /// <summary>
    /// Each call carries a new GUID as trans_no, so no two calls repeat a transaction number. The
    /// sign of amount sets the direction: the tests use +50 to add money and -20 to pay.
    /// </summary>
    private static XElement PayOrTopUp(string card, string password, decimal amount)
    {
        return Soap.Call("PayOrTopUP", "branchNo", "0001", "terminalNo", "T01", "trans_no", Guid.NewGuid().ToString("N"), "lqb_pass", password, "cardId", card, "remark", "测试", "amount", amount);
    }

    [Fact]
    public void CardInfoAnswersEachCard()
    {
        string first = NewCard(10m, "张三", "13800000001"), second = NewCard(25.5m, "李四", "13800000002");
        XElement a = CardInfo(first), b = CardInfo(second);
        // Amounts come back with two decimals: 10m as "10.00" and 25.5m as "25.50".
        Assert.Equal(new[] { "true", first, "张三", "13800000001", "10.00" }, new[] { a.Get("State"), a.Get("CardID"), a.Get("VipName"), a.Get("MobileNo"), a.Get("CurrAmont") });
        Assert.Equal(new[] { "true", "李四", "13800000002", "25.50" }, new[] { b.Get("State"), b.Get("VipName"), b.Get("MobileNo"), b.Get("CurrAmont") });
        // The stored password 123456 must not appear anywhere in the answer XML.
        Assert.DoesNotContain("123456", a.ToString());

        // A card id that was never inserted gives State false and a message instead of failing the
        // call.
        XElement unknown = CardInfo("NOSUCHCARD");
        Assert.Equal("false", unknown.Get("State"));
        Assert.StartsWith("没有找到卡信息", unknown.Get("Message"));
    }

    [Fact]
    public void PayOrTopUpMovesTheBalance()
    {
        string card = NewCard(0m, "王五", "13800000003");
        // A top-up succeeds with an empty password, while the payment below needs the card's
        // password.
        Assert.Equal("true", PayOrTopUp(card, "", 50m).Get("State"));
        Assert.Equal("50.00", CardInfo(card).Get("CurrAmont"));
        Assert.Equal("true", PayOrTopUp(card, "123456", -20m).Get("State"));
        XElement info = CardInfo(card);
        // Trace: 0 + 50 − 20 leaves 30.00. The expected LjAmount equals the 20 paid, and CrAmount
        // equals the 50 topped up.
        Assert.Equal(new[] { "30.00", "20.00", "50.00" }, new[] { info.Get("CurrAmont"), info.Get("LjAmount"), info.Get("CrAmount") });
    }

    [Fact]
    public void PayOrTopUpRefusals()
    {
        string card = NewCard(30m, "赵六", "13800000004");
        XElement wrongPassword = PayOrTopUp(card, "000000", -1m);
        Assert.Equal(new[] { "false", "密码错误" }, new[] { wrongPassword.Get("State"), wrongPassword.Get("Msg") });
        // -30.01 asks for one cent more than the 30.00 balance, which is the smallest amount that
        // must be refused.
        XElement beyond = PayOrTopUp(card, "123456", -30.01m);
        Assert.Equal(new[] { "false", "余额不足" }, new[] { beyond.Get("State"), beyond.Get("Msg") });
        // Neither refused call may change the balance.
        Assert.Equal("30.00", CardInfo(card).Get("CurrAmont"));
    }

    [Fact]
    public void CouponsReachedByTheSale()
    {
        string ticket = "T" + Guid.NewGuid().ToString("N").Substring(0, 10);
        // The coupon is valid from one day before now to one day after, with threshold 50 and
        // value 10. The sale below totals 25 × 2 + 5 × 1 = 55, which reaches 50.
        Db.Scalar($"insert into ticket_info values('{ticket}', '满50减10', getdate() - interval '1 day', getdate() + interval '1 day', '0', 50, 10)");
        string items = "[{\"ItemNo\":\"1001\",\"SourcePrice\":\"25\",\"salePrice\":\"25\",\"saleQty\":\"2\",\"specType\":\"0\"},"
            + "{\"ItemNo\":\"1002\",\"SourcePrice\":\"5\",\"salePrice\":\"5\",\"saleQty\":\"1\",\"specType\":\"0\"}]";

        // The coupon goes in as vipNo, with "^ED" in front of its number.
        XElement reached = Soap.Call("DZQGetdzqCalc", "branchNo", "0001", "vipNo", "^ED" + ticket, "itemStr", items);
        Assert.Equal("true", reached.Get("State"));
        Assert.StartsWith("满50减10\t" + ticket + "\t", reached.Get("RetValue"));
        // RetValue is tab-separated, and the expected values include 10.00 twice followed by 1.
        Assert.Contains("\t10.00\t10.00\t1\t", reached.Get("RetValue"));
        // An empty itemStr is refused with its own message.
        Assert.Equal("没有传入销售商品信息", Soap.Call("DZQGetdzqCalc", "branchNo", "0001", "vipNo", ticket, "itemStr", "").Get("Message"));
    }

    [Fact]
    public void CsvExportWithHeaderCacheAndTestCoupon()
    {
        string tag = Guid.NewGuid().ToString("N");
        Db.Scalar($"insert into sys_option values('{tag}1', '甲', 'x,y', '0'); insert into sys_option values('{tag}2', '乙', '2', '0')");
        string sql = $"select system_id, system_name, system_value from sys_option where system_id like '{tag}%' order by system_id";
        // The answer element's text is the Base64 of the CSV bytes and is decoded with the
        // platform default encoding. The key names the cached result, kept for 5 minutes.
        string Csv(string key) => Encoding.Default.GetString(Convert.FromBase64String(Soap.Call("GenerateCsvBySql", "sql", sql, "key", key, "cacheMinutes", 5).Value));

        string csv = Csv(tag);
        // Rows end in CRLF after a header of column names, and "x,y" is quoted because it contains
        // a comma.
        Assert.Equal($"system_id,system_name,system_value\r\n{tag}1,甲,\"x,y\"\r\n{tag}2,乙,2\r\n", csv);
        Db.Scalar($"delete from sys_option where system_id like '{tag}%'");
        // The rows were deleted, so an identical CSV under the same key can only come from the
        // cached answer.
        Assert.Equal(csv, Csv(tag));
        // A new key runs the query again, and with no rows the CSV still holds the header line.
        Assert.Equal("system_id,system_name,system_value\r\n", Csv(tag + "new"));

        // This test inserts no rows for this query. It expects these values as the answer to this
        // exact SQL, with an empty key and no caching.
        string coupon = Encoding.Default.GetString(Convert.FromBase64String(Soap.Call("GenerateCsvBySql", "sql", "select a.coupon_no,b.coupon_name,b.coupon_describe,a.begin_date,a.end_date from t", "key", "", "cacheMinutes", 0).Value));
        Assert.StartsWith("ED880210001,测试电子券,0000,", coupon);
        Assert.EndsWith(",10.00,5.00,是否正常,0,1,2359,1,1,周一\r\n", coupon);
        // A query that fails on an unknown column gives an empty string instead of a fault.
        Assert.Equal("", Soap.Call("GenerateCsvBySql", "sql", "select no_such_column from sys_option", "key", "", "cacheMinutes", 0).Value);
    }
}
