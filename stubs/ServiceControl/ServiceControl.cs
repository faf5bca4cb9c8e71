// Stand-in for the application server's own services, which 004 publishes from its /services argument:
// one JSON operation that hands the action it is given to ExecuteActionNotifier, so that the host acts on
// it (the application server stops on "close").
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using SELBENOR.Foundation.Tools;

namespace ServiceControl
{
    [ServiceContract]
    public interface IServiceControl
    {
        /// <summary>POST …/execute/{action}: hands the action to the host.</summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "execute/{action}", ResponseFormat = WebMessageFormat.Json)]
        ExecuteActionResult Execute(string action);
    }

    [DataContract]
    public class ExecuteActionResult
    {
        [DataMember] public string Action { get; set; }

        /// <summary>True when a host listens for actions.</summary>
        [DataMember] public bool Accepted { get; set; }
    }

    [ServiceBehavior]
    public class ServiceControlService : IServiceControl
    {
        public ExecuteActionResult Execute(string action)
        {
            return new ExecuteActionResult { Action = action, Accepted = ExecuteActionNotifier.Notify(this, action) };
        }
    }
}
