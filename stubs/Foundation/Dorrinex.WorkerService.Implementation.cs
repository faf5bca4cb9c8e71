// Stand-in for the worker-service host's implementation assembly (outside): the message gateway
// settings of the host's command line, which the host exports as "QueueThreadStarter.Arguments".
namespace Dorrinex.WorkerService.Implementation
{
    public class MessageGatewayCommandLine
    {
        /// <summary>Name of the client endpoint (in the host's .config) of the gateway's second connection.</summary>
        public string SecondaryEndpoint { get; set; }
    }
}
