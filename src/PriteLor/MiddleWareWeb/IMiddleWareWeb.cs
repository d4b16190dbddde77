namespace PriteLor.MiddleWareWeb
{
    using DYH.Data.Settings.PayConfig;
    using DYH.Data.Source;
    using System.ServiceModel;
    using System.ServiceModel.Web;

    /// <summary>
    /// 中间件web协议.
    /// </summary>
    [ServiceContract(Namespace = "http://paymiddleware.example")]
    interface IMiddleWareWeb
    {

        /// <summary>
        /// 打开中间件状态
        /// </summary>
        /// <returns>打开返回true,关闭返回false.</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "OpenState")]
        bool OpenState();
    }
}
