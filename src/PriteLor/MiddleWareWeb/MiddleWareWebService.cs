/*
 * Hosts the OpenState web operation declared by IMiddleWareWeb, which returns true unconditionally
 * to any caller that reaches it.
 */
namespace PriteLor.MiddleWareWeb
{
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.ServiceModel.Web;
    using System;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json;
    using System.Security.Cryptography;
    using System.Linq;
    using System.Web.Services.Protocols;
    using Newtonsoft.Json.Converters;
    using System.Runtime.Serialization.Json;
    using DYH.Data.Settings.PayConfig;

    /// <summary>
    /// A single instance handles every call with ConcurrencyMode.Multiple, so any state added to
    /// this class is shared by concurrent requests.
    /// </summary>
    [SoapRpcService(RoutingStyle = SoapServiceRoutingStyle.SoapAction)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class MiddleWareWebService : IMiddleWareWeb
    {
        public bool OpenState()
        {
            return true;
        }
    }
}
