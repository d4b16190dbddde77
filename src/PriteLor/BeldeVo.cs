/*
 * Hosts two WCF services on one configured address and port and keeps them running. StartService
 * opens a web-style host under /MiddleWareWeb, then a SOAP host under /MiddleWare. A shared
 * 10-second timer rebuilds both hosts when the SOAP host leaves the Opened state. Start checks the
 * address and port before its first StartService, while Pause, Stop and Continue work on the same
 * Host and webHost fields, and isRun looks only at the SOAP host. Apply opens the settings window,
 * Revoke closes the payment utilities, and status text for callers is kept in Msg.
 */
using System;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using DYH.Data.Source;
using DYH.Data.Settings.PayConfig;
using IKsPayBasic;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Xml;
using Newtonsoft.Json;
using PriteLor.ConfigUtility;
using PriteLor.ConfigureUtility;

namespace PriteLor
{
    public class BeldeVo : IPayService
    {
        private ServiceHost Host;
        private ServiceHost webHost;
        /// <summary>
        /// Static, so every instance shares one timer; it starts only after a successful open in
        /// StartService, and Stop halts it.
        /// </summary>
        private static System.Timers.Timer TimerStatus = new System.Timers.Timer();
        public BeldeVo()
        {
            TimerStatus.Elapsed += new ElapsedEventHandler(TimerStatus_Elapsed);
            // Elapsed is raised on a thread-pool thread, not the UI thread.
            TimerStatus.Interval = 10000; //设置定时间隔(毫秒为单位)
        }
        /// <summary>
        /// Any Host state other than Opened (for example Faulted or Closed) leads to a full rebuild
        /// of both hosts.
        /// </summary>
        private void TimerStatus_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (Host.State != CommunicationState.Opened)
            {
                try
                {
                    // Close may throw on a faulted host; the exception is swallowed so the restart
                    // still happens.
                    Host.Close();
                    Host = null;
                }
                catch (Exception) { }
                // Abort rather than Close, so the release happens at once even if the web host is
                // faulted.
                webHost.Abort(); //放开web终结点的地址, 否则重新启动时地址已被占用

                // Replaces Host and webHost with new ServiceHost objects; the timer is already
                // enabled, so it is not started again.
                StartService();
            }
        }
        /// <summary>
        /// 初始化配置
        /// </summary>
        private bool InitPayEnable(MSsqlSource link, string serverIp, string serverPort)
        {
            // These assign the PriteLor Configure fields; Start reads its address and port from
            // DYH.Data.Settings.PayConfig.Configure.
            Configure.ServerIp = serverIp;
            Configure.ServerPort = serverPort;
            wSettings frm = new wSettings();
            // Modal, so Apply returns true only after the settings window is closed.
            frm.ShowDialog();
            return true;
        }

        //撤销设置
        private bool RevokeEnv(MSsqlSource conn)
        {
            // Closed one after another with no try, so an exception from any of them skips the
            // rest and reaches Revoke.
            AliPayUtility.Close();
            WechatUtility.Close();
            BestPayUtility.Close();
            TigerPayUtility.Close();
            UnionPayUtility.Close();
            // Revoke returns CloseLQB's result, and CloseLQB can also write a message into Msg
            // through the ref parameter.
            return new LQBUtility().CloseLQB(ref Msg);
        }

        /// <summary>
        /// 启动wcf服务
        /// </summary>
        public void Start()
        {
            ServiceIp = DYH.Data.Settings.PayConfig.Configure.ServerIp;
            ServicePort = DYH.Data.Settings.PayConfig.Configure.Port;
            // A null or empty address or port stops Start with an exception before any host is
            // created.
            if (string.IsNullOrEmpty(ServiceIp))
            {
                throw new Exception("服务地址不能为空");
            }
            if (string.IsNullOrEmpty(ServicePort))
            {
                throw new Exception("服务端口号不能为空");
            }
            // Exceptions thrown while opening a host leave Start unchanged; a false result means
            // Host did not reach Opened.
            if (!StartService()) //启动出现异常错误
            {
                throw new Exception(msg);
            }
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        private bool StartService()
        {
            string hostUri = "http://" + ServiceIp + ":" + ServicePort + "/MiddleWareWeb";
            Uri url = new Uri(hostUri);
            // Passing an instance rather than a type makes this host serve every request with that
            // one object.
            webHost = new ServiceHost(new MiddleWareWeb.MiddleWareWebService(), url);
            // WebHttpBinding with WebHttpBehavior exposes plain HTTP (non-SOAP) calls; quotas are
            // raised to their maximums, with 30-second send and receive timeouts and a 10-second
            // open timeout.
            webHost.AddServiceEndpoint(typeof(MiddleWareWeb.IMiddleWareWeb), new WebHttpBinding
            {
                AllowCookies = true,
                ProxyAddress = null,
                MaxBufferSize = int.MaxValue,
                MaxBufferPoolSize = int.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
                ReceiveTimeout = TimeSpan.FromSeconds(30),
                SendTimeout = TimeSpan.FromSeconds(30),
                UseDefaultWebProxy = false,
                WriteEncoding = Encoding.UTF8,
                OpenTimeout = TimeSpan.FromSeconds(10),
                ReaderQuotas = new XmlDictionaryReaderQuotas { MaxArrayLength = int.MaxValue, MaxBytesPerRead = int.MaxValue, MaxDepth = int.MaxValue, MaxStringContentLength = int.MaxValue, MaxNameTableCharCount = int.MaxValue },
            }, hostUri).EndpointBehaviors.Add(new WebHttpBehavior());

            // Opened first, so if it throws, the SOAP host below is never built and Host keeps its
            // previous value.
            webHost.Open();

            Uri baseUri = new Uri("http://" + ServiceIp + ":" + ServicePort + "/MiddleWare");
            PayService service = new PayService();

            Host = new ServiceHost(service, baseUri); //添加MiddleWare终结点
            BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
            basicHttpBinding.MaxBufferPoolSize = long.MaxValue;
            basicHttpBinding.MaxReceivedMessageSize = int.MaxValue;
            basicHttpBinding.MaxBufferSize = int.MaxValue;
            basicHttpBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            basicHttpBinding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            basicHttpBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            basicHttpBinding.ReaderQuotas.MaxDepth = int.MaxValue;
            basicHttpBinding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            basicHttpBinding.OpenTimeout = new TimeSpan(0, 1, 0);
            basicHttpBinding.ReceiveTimeout = new TimeSpan(0, 1, 0);
            basicHttpBinding.SendTimeout = new TimeSpan(0, 1, 0);
            // Streamed transfer lets large byte[] requests and replies pass without being fully
            // buffered.
            basicHttpBinding.TransferMode = TransferMode.Streamed;
            basicHttpBinding.UseDefaultWebProxy = false;
            basicHttpBinding.TextEncoding = Encoding.UTF8;
            Host.AddServiceEndpoint(typeof(IMiddleWare), basicHttpBinding, baseUri); //添加IMiddleWare的endpoint   

            ServiceMetadataBehavior metadataBehavior = new ServiceMetadataBehavior();  //描述

            metadataBehavior.HttpGetEnabled = true; //允许获取描述
            // WSDL metadata is served by HTTP GET at the same base URI as the endpoint.
            metadataBehavior.HttpGetUrl = baseUri; //描述地址
            Host.Description.Behaviors.Add(metadataBehavior); //添加描述

            Host.Open(); //打开服务
            // The Enabled check keeps a timer-driven restart from starting a timer that is already
            // running.
            if (Host.State == CommunicationState.Opened && !TimerStatus.Enabled) TimerStatus.Start(); //启动监控服务端状态
            // True only when Host reached Opened; webHost's state plays no part in the result.
            return isRun;
        }
        /// <summary>
        /// 暂停服务
        /// </summary>
        /// <returns></returns>
        public bool Pause()
        {
            // When nothing is running, no action is taken and the result is true; otherwise the
            // result is Stop's.
            return isRun ? Stop() : true;
        }
        /// <summary>
        /// 停止wcf服务
        /// </summary>
        public bool Stop()
        {
            bool success = true;
            // Stopped first so the health check cannot reopen the hosts while they are being
            // closed.
            TimerStatus.Stop();

            // When Host is already stopped, webHost is still aborted so its address is freed, and
            // the call counts as a success.
            if (Host == null || Host.State == CommunicationState.Closed)
            {
                webHost?.Abort();
                Msg = "服务器已经关闭,无需重复关闭";
                return success;
            }

            try
            {
                // Each close waits up to 5 seconds; a timeout or error goes to the catch, which
                // aborts webHost and marks failure.
                Host.Close(TimeSpan.FromSeconds(5));
                webHost.Close(TimeSpan.FromSeconds(5));
            }
            catch (Exception ex)
            {
                webHost.Abort();
                success = false;
                Msg = "错误信息:" + ex.Message;
            }
            // Only a Closed Host is cleared to null; any other state reports failure and leaves
            // Host set.
            if (Host.State == CommunicationState.Closed)
            {
                Msg = "关闭服务器成功";
                Host = null;
            }

            else
            {
                success = false;
                Msg = "关闭服务失败,请重新尝试";
            }

            return success;
        }
        /// <summary>
        /// 启动服务
        /// </summary>
        public bool Continue()
        {
            if (isRun) //服务处于运行中状态则不允许使用继续业务
                return true;
            // Skips Start's address checks and reuses the ServiceIp and ServicePort that were
            // already loaded.
            return StartService();
        }
        /// <summary>
        /// 生成环境
        /// </summary>
        public bool Apply()
        {
            // Each read of Global.conn opens a new database connection.
            var link = Global.conn;
            if (link == null)
            {
                Msg = "可能服务器未配置或未启动";
                return false;
            }
            else
            {
                return InitPayEnable(link, DYH.Data.Settings.PayConfig.Configure.ServerIp, DYH.Data.Settings.PayConfig.Configure.Port);
            }
        }
        /// <summary>
        /// 撤销环境
        /// </summary>
        public bool Revoke()
        {
            var link = Global.conn;
            return RevokeEnv(link);
        }
        /// <summary>
        /// 服务是否正在运行
        /// </summary>
        public bool isRun
        {
            get
            {
                // Only the SOAP host counts here; webHost may be in any state.
                return Host != null && Host.State == CommunicationState.Opened;
            }
        }

        private string ServiceIp;
        private string ServicePort;
        private string Msg;
        /// <summary>
        /// Read-only view of Msg, the last status text set by Stop, Apply or CloseLQB.
        /// </summary>
        public string msg
        {
            get
            {
                return Msg;
            }
        }
        /// <summary>
        /// 程序名称:显示在服务配置界面的标题上
        /// </summary>
        /// <returns></returns>
        public string ServiceName
        {
            // A fixed string; no setting changes it.
            get { return ("dralevex"); }
        }
    }
}
