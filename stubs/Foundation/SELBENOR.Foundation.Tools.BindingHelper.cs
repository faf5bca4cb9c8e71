// Stand-in for the maker's framework assembly (SELBENOR.Foundation.Tools): the binding the application
// server (004) gives its non-JSON services. Written from the caller.
using System;
using System.ServiceModel;

namespace SELBENOR.Foundation.Tools
{
    public static class BindingHelper
    {
        /// <summary>A local named-pipe binding for large messages and long calls.</summary>
        public static NetNamedPipeBinding CreateNamedPipeBinding()
        {
            return new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max,
                SendTimeout = TimeSpan.FromMinutes(10),
                ReceiveTimeout = TimeSpan.FromMinutes(10)
            };
        }
    }
}
