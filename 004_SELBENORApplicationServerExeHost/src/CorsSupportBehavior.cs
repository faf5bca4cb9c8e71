/*
 * Adds CORS handling to a WCF endpoint when its dispatcher is built. ApplyDispatchBehavior
 * registers a reply inspector that adds the CORS headers to every outgoing reply. It replaces the
 * operation selector with a wrapper that sends HTTP OPTIONS requests to an extra operation, and
 * registers that operation. The extra operation's invoker does nothing, and its formatter builds
 * the empty 200 reply. The wrapper keeps the selector that is in place when ApplyDispatchBehavior
 * runs, which is why the order of behaviors matters. The client and binding hooks stay empty.
 */
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace SELBENOR.ApplicationServer.ExeHost
{
    /// <summary>
    /// Lets web pages of other origins call a web endpoint: every reply carries the CORS headers, and an OPTIONS
    /// preflight request is answered with an empty 200 reply instead of reaching an operation.
    /// Add it after the WebHttpBehavior, whose operation selector it wraps.
    /// </summary>
    public class CorsSupportBehavior : IEndpointBehavior
    {
        private const string PreflightOperation = "CorsPreflight";

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            var runtime = endpointDispatcher.DispatchRuntime;
            // The inspector sees every reply of the endpoint, including the preflight reply, so
            // the preflight answer gets the same headers.
            runtime.MessageInspectors.Add(new CorsHeaderInspector());
            // The wrapper keeps the selector that is current at this point and passes every
            // request that is not OPTIONS on to it.
            runtime.OperationSelector = new PreflightOperationSelector(runtime.OperationSelector);
            // The name must equal PreflightOperation, the string the selector returns for OPTIONS.
            // DeserializeRequest false means the request body is not read for it.
            runtime.Operations.Add(new DispatchOperation(runtime, PreflightOperation, null, null)
            {
                Invoker = new PreflightInvoker(),
                Formatter = new PreflightFormatter(),
                DeserializeRequest = false
            });
        }

        public void Validate(ServiceEndpoint endpoint) { }

        private class CorsHeaderInspector : IDispatchMessageInspector
        {
            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                return null;
            }

            public void BeforeSendReply(ref Message reply, object correlationState)
            {
                // With no reply message there is nothing to add headers to.
                if (reply == null) return;
                HttpResponseMessageProperty response;
                // Reuses an HTTP response property set earlier, such as the 200 from
                // PreflightFormatter, so its status code is kept. Otherwise it adds a new one.
                if (reply.Properties.TryGetValue(HttpResponseMessageProperty.Name, out object value))
                    response = (HttpResponseMessageProperty)value;
                else
                    reply.Properties.Add(HttpResponseMessageProperty.Name, response = new HttpResponseMessageProperty());

                // The headers are set through the indexer, so existing headers with the same names
                // are replaced rather than duplicated.
                response.Headers["Access-Control-Allow-Origin"] = "*";
                response.Headers["Access-Control-Allow-Methods"] = "GET, POST, PUT, DELETE, OPTIONS";
                response.Headers["Access-Control-Allow-Headers"] = "Content-Type, Accept, Authorization, X-Requested-With";
                // Max-Age is in seconds: 1728000 / 86400 = 20 days during which a browser may
                // reuse the preflight result.
                response.Headers["Access-Control-Max-Age"] = "1728000";
            }
        }

        private class PreflightOperationSelector : IDispatchOperationSelector
        {
            private readonly IDispatchOperationSelector _inner;

            public PreflightOperationSelector(IDispatchOperationSelector inner) { _inner = inner; }

            public string SelectOperation(ref Message message)
            {
                // Only messages received over HTTP carry this property. The method is compared
                // case-sensitively with "OPTIONS".
                if (message.Properties.TryGetValue(HttpRequestMessageProperty.Name, out object value) &&
                    ((HttpRequestMessageProperty)value).Method == "OPTIONS")
                    return PreflightOperation;
                // Without an inner selector, every other request gets the empty operation name.
                return _inner != null ? _inner.SelectOperation(ref message) : "";
            }
        }

        private class PreflightInvoker : IOperationInvoker
        {
            /// <summary>
            /// Being synchronous, the invoker is called through Invoke; the Begin/End pair below
            /// only throws.
            /// </summary>
            public bool IsSynchronous => true;

            public object[] AllocateInputs() => new object[0];

            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                outputs = new object[0];
                // No result and no outputs, since the formatter builds the reply without them.
                return null;
            }

            public System.IAsyncResult InvokeBegin(object instance, object[] inputs, System.AsyncCallback callback, object state)
            {
                throw new System.NotSupportedException();
            }

            public object InvokeEnd(object instance, out object[] outputs, System.IAsyncResult result)
            {
                throw new System.NotSupportedException();
            }
        }

        private class PreflightFormatter : IDispatchMessageFormatter
        {
            /// <summary>
            /// Nothing to read: the preflight has no parameters, and its DeserializeRequest is
            /// switched off.
            /// </summary>
            public void DeserializeRequest(Message message, object[] parameters) { }

            public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
            {
                // A message with a null body. SuppressEntityBody makes the HTTP response status
                // 200 with no content.
                var reply = Message.CreateMessage(messageVersion, (string)null);
                reply.Properties.Add(HttpResponseMessageProperty.Name,
                    new HttpResponseMessageProperty { StatusCode = HttpStatusCode.OK, SuppressEntityBody = true });
                return reply;
            }
        }
    }
}
