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
        /// <summary>GET …/execute/{action}: hands the action to the host (a GET, since Mono's WCF ends the
        /// process on a POST whose body it cannot read).</summary>
        [OperationContract]
        [WebGet(UriTemplate = "execute/{action}", ResponseFormat = WebMessageFormat.Json)]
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
