/*
 * Drives payment-type settings through the dialog opened by BeldeVo.Apply, through BeldeVo.Revoke
 * and through the per-type utility classes, then checks the rows they leave in sys_option,
 * ba_payment_info, sys_t_system and cm_t_cmdata. The tigerzjj_rights value is a string of '0'/'1'
 * flags: the traced results show Alipay at index 6, WeChat at 10, the utility class named BestPay
 * at 11 and the UnionPay/云闪付 utility at 15. Database state persists between tests, so each test
 * first clears or seeds the tables it asserts on.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PriteLor.ConfigUtility;
using Xunit;
using BeldeVo = PriteLor.BeldeVo;

[Collection("service")]
public class SettingsTests
{
    private static string Option(string id)
    {
        // The id is spliced into the SQL text, and a missing row comes back as "" through Db.Text.
        return Db.Text($"select system_value from sys_option where system_id = '{id}'");
    }

    /// <summary>
    /// 由 BeldeVo.Apply 打开设置窗口, 读出各勾选框, 切换给出的几项, 按确定.
    /// </summary>
    private static bool[] Dialog(params string[] toggle)
    {
        bool applied = false;
        var thread = new Thread(() => applied = new BeldeVo().Apply());
        // WinForms dialogs need a single-threaded apartment, so Apply runs on its own STA thread.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        Form form = null;
        // Polls every 100 ms, up to 200 times (about 20 s), for the first visible form.
        for (int i = 0; i < 200 && form == null; i++)
        {
            Thread.Sleep(100);
            form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
        }
        Assert.NotNull(form);
        bool[] states = null;
        // Controls may only be touched on the form's own thread. States are read before any
        // toggling, so the returned array shows the boxes as they opened; only direct children of
        // the form are scanned.
        form.Invoke((Action)(() =>
        {
            var boxes = form.Controls.OfType<CheckBox>().ToList();
            states = boxes.Select(b => b.Checked).ToArray();
            boxes.Where(b => toggle.Contains(b.Text)).ToList().ForEach(b => b.Checked = !b.Checked);
            form.Controls.OfType<Button>().Single(b => b.Text == "确定").PerformClick();
        }));
        // After OK is clicked, Apply must return within 20 s with true.
        Assert.True(thread.Join(20000));
        Assert.True(applied);
        return states;
    }

    [Fact]
    public void DialogAppliesCheckedAndClosesUncheckedTypes()
    {
        // Emptying both tables makes the dialog open with all five boxes unchecked.
        Db.Scalar("delete from sys_option; delete from ba_payment_info");
        Assert.Equal(new[] { false, false, false, false, false }, Dialog("支付宝", "微信"));
        Assert.Equal("http://127.0.0.1:8734/MiddleWare", Option("alipay_zjj_url"));
        Assert.Equal("http://127.0.0.1:8734/MiddleWare", Option("wechat_zjj_url"));
        // Enabling Alipay and WeChat records four pay_way codes; they are sorted here so the order
        // of insertion does not matter.
        Assert.Equal("I3,I5,I6,I7", Db.Text("select string_agg(pay_way, ',' order by pay_way) from ba_payment_info"));
        Assert.Equal("0000001000100000", Option("tigerzjj_rights"));

        // The second run sees the first two boxes checked. Unchecking WeChat removes every wechat_
        // option, and the rights flag moves from index 10 to index 15.
        Assert.Equal(new[] { true, true, false, false, false }, Dialog("微信", "云闪付"));
        Assert.Equal("0", Db.Text("select count(*) from sys_option where system_id like 'wechat_%'"));
        Assert.Equal("http://127.0.0.1:8734/MiddleWare", Option("yunp_zjj_url"));
        Assert.Equal("0000001000000001", Option("tigerzjj_rights"));
    }

    [Fact]
    public void RevokeClosesEveryTypeAndTheWallet()
    {
        // The utilities are run after these static values are set, and the values are left set.
        PriteLor.Configure.ServerIp = "127.0.0.1";
        PriteLor.Configure.ServerPort = "8734";
        AliPayUtility.Apply();
        WechatUtility.Apply("127.0.0.1", "8734");
        BestPayUtility.Apply();
        Assert.True(TigerPayUtility.Apply());
        UnionPayUtility.Apply();
        // Seeds the tables with one branch setting and three system rows, so the effects of Revoke
        // can be checked exactly.
        Db.Scalar("delete from sys_t_system; delete from cm_t_cmdata; delete from middleware_branch_setting; insert into middleware_branch_setting values('0001', 0, '1');"
            + "insert into sys_t_system values('lqb_flag', '1'), ('POS_CHANGE_TO_SAVING', '1'), ('tigerzjj_rights', '1111')");

        var service = new BeldeVo();
        Assert.True(service.Revoke());
        Assert.Equal("零钱包功能已关闭，重启中间件后生效！", service.msg);
        Assert.Equal("tigerzjj_rights", Db.Text("select string_agg(system_id, ',') from sys_option"));
        Assert.Equal("0000000000000000", Option("tigerzjj_rights"));
        // Revoke leaves only the rights row in sys_t_system, with its first flag cleared: 1111
        // becomes 0111.
        Assert.Equal("tigerzjj_rights=0111", Db.Text("select string_agg(sys_var_id || '=' || sys_var_value, ',') from sys_t_system"));
        Assert.Equal("2", Db.Text("select count(*) from cm_t_cmdata where branch_no = ',0001,'"));
    }

    [Fact]
    public void RightsBitsOfEachType()
    {
        PriteLor.Configure.ServerIp = "127.0.0.1";
        PriteLor.Configure.ServerPort = "8734";
        Action[] applies = { AliPayUtility.Apply, () => WechatUtility.Apply("127.0.0.1", "8734"), BestPayUtility.Apply, UnionPayUtility.Apply };
        string[] created = { "0000001000000000", "0000000000100000", "0000000000010000", "0000000000000001" };
        for (int i = 0; i < applies.Length; i++)
        {
            // Clearing sys_option before each apply makes the rights string start from nothing, so
            // each expected value holds one flag.
            Db.Scalar("delete from sys_option");
            applies[i]();
            Assert.Equal(created[i], Option("tigerzjj_rights"));
        }

        // A two-character value is padded to 16: "01" plus the Alipay flag gives 0100001000000000.
        Db.Scalar("update sys_option set system_value = '01' where system_id = 'tigerzjj_rights'");
        AliPayUtility.Apply();
        Assert.Equal("0100001000000000", Option("tigerzjj_rights"));
        Db.Scalar("update sys_option set system_value = '1111111111111111' where system_id = 'tigerzjj_rights'");
        // On all ones, applying WeChat clears index 7 while index 10 stays set; closing all four
        // types then clears indexes 6, 10, 11 and 15.
        WechatUtility.Apply("127.0.0.1", "8734");
        Assert.Equal("1111111011111111", Option("tigerzjj_rights"));
        AliPayUtility.Close();
        Assert.True(WechatUtility.Close());
        BestPayUtility.Close();
        UnionPayUtility.Close();
        Assert.Equal("1111110011001110", Option("tigerzjj_rights"));

        // A 17-character value keeps its length, and the extra index 16 survives both apply and
        // close.
        Db.Scalar("update sys_option set system_value = '00000000000000001' where system_id = 'tigerzjj_rights'");
        UnionPayUtility.Apply();
        Assert.Equal("00000000000000011", Option("tigerzjj_rights"));
        UnionPayUtility.Close();
        Assert.Equal("00000000000000001", Option("tigerzjj_rights"));
        Db.Scalar("delete from sys_option");
    }
}
