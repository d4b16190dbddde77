/*
 * Tests the BeldeVo service class in-process, and also the service process started by the fixture,
 * over SOAP. The first test hosts its own BeldeVo on the Configure address. It checks the REST
 * open-state endpoint, the WSDL and a SOAP call, then walks Stop, Pause, Continue and recovery by
 * the status timer. The other tests check that an empty address or port is refused and that
 * several operations return their fixed replies.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using DYH.Data.Settings.PayConfig;
using BeldeVo = PriteLor.BeldeVo;
using Xunit;

[Collection("service")]
public class ServiceTests
{
    [Fact]
    public void StartServesSoapAndRestThenStopPauseContinue()
    {
        var service = new BeldeVo();
        string url = "http://" + Configure.ServerIp + ":" + Configure.Port;
        // Start opens both the SOAP endpoint (/MiddleWare) and the web endpoint (/MiddleWareWeb);
        // the three calls below touch each one.
        service.Start();
        Assert.True(service.isRun);
        Assert.Equal("true", Soap.Http(url + "/MiddleWareWeb/OpenState"));
        Assert.Contains("GetMiddleWareVersionNo", Soap.Http(url + "/MiddleWare?wsdl"));
        Assert.Equal("5.1.24208.1", Soap.CallAt(url, "GetMiddleWareVersionNo").Value);

        Assert.True(service.Stop());
        Assert.Equal("关闭服务器成功", service.msg);
        Assert.False(service.isRun);
        // Stopping an already stopped service still returns true, but with the already-closed
        // message.
        Assert.True(service.Stop());
        Assert.Equal("服务器已经关闭,无需重复关闭", service.msg);

        // Continue on a stopped service reopens it and returns true; Pause then leaves isRun false
        // until the next Continue.
        Assert.True(service.Continue());
        Assert.True(service.Pause());
        Assert.False(service.isRun);
        Assert.True(service.Continue());
        Assert.Equal("true", Soap.Http(url + "/MiddleWareWeb/OpenState"));

        // 主服务不在打开状态: 监控与 Stop 都要放开 web 终结点的地址, 服务才能重开
        FieldInfo host = typeof(BeldeVo).GetField("Host", BindingFlags.NonPublic | BindingFlags.Instance);
        ((ServiceHost)host.GetValue(service)).Abort();
        // Calls the private timer handler directly with null sender and args. After the aborted
        // host it must report isRun true again.
        typeof(BeldeVo).GetMethod("TimerStatus_Elapsed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { null, null });
        Assert.True(service.isRun);
        ((ServiceHost)host.GetValue(service)).Abort();
        Assert.True(service.Stop());
        Assert.True(service.Continue());
        Assert.Equal("true", Soap.Http(url + "/MiddleWareWeb/OpenState"));
        Assert.True(service.Stop());
    }

    [Fact]
    public void EmptyAddressOrPortIsRefused()
    {
        string ip = Configure.ServerIp, port = Configure.Port;
        // Configure values are static and shared across the collection, so finally restores them
        // even when an assertion fails.
        try
        {
            Configure.ServerIp = "";
            Assert.Equal("服务地址不能为空", Assert.Throws<Exception>(() => new BeldeVo().Start()).Message);
            Configure.ServerIp = ip;
            Configure.Port = "";
            Assert.Equal("服务端口号不能为空", Assert.Throws<Exception>(() => new BeldeVo().Start()).Message);
        }
        finally
        {
            Configure.ServerIp = ip;
            Configure.Port = port;
        }
    }

    [Fact]
    public void FixedAnswersOverSoap()
    {
        // These operations are given arbitrary argument values; only their constant replies are
        // checked.
        Assert.Equal("0", Soap.Call("GetOtherAction", "content", "a").Value);
        Assert.Equal("0", Soap.Call("CheckFilesInfo", "content", "a").Value);
        string json = Soap.Call("TigerActionBackJson", "type", "t").Value;
        Assert.Contains("\"message\": \"获取成功\"", json);
        Assert.Equal(json, Soap.Call("TigerActionBackStr", "type", "t").Value);
        // The byte reply arrives as base64 in the SOAP body; decoded as UTF-8 it must equal the
        // JSON text.
        Assert.Equal(json, Encoding.UTF8.GetString(Convert.FromBase64String(Soap.Call("TigerActionBackByte", "type", "t").Value)));
        Assert.Equal("调用错误！", Soap.Call("GetItemPlu", "guid", "g", "itemNo", "1").Get("Message"));
        Assert.Equal("调用错误！", Soap.Call("DZQCreateCalc", "branchNo", "01").Get("Message"));
        Assert.Equal("使用成功", Soap.Call("DZQUsedzqCalc", "branchNo", "01").Get("Msg"));
        Assert.Equal("接口没有实现,请联系服务商", Soap.Call("Alipay2RefundOrder2", "alypayTradeNo", "t", "amount", 1m).Get("Desc"));
        Assert.Equal("未实现退款接口", Soap.Call("Wechat1RefundOrder", "trandNo", "t", "amount", 1m).Get("Desc"));
        // The cancel operations return an empty Result element with no child fields.
        Assert.Empty(Soap.Call("Alipay2CancelOrder", "orderid", "o").Elements());
        Assert.Empty(Soap.Call("Wechat1CancelOrder", "trandNo", "o").Elements());
    }
}
