using Dorrinex.Service.MessageGateway.Contract;
using Dorrinex.Service.MessageGateway.LegacyClient;
using SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing
{
    /// <summary>
    /// Inbound handlers are chosen by asking each AreYou with the message type; the first that
    /// answers true is expected to handle it.
    /// </summary>
    internal interface IMessageHandlerInbound
    {
        /// <summary>
        /// Indicates, whether this message handler implementation is responsible for dealing with the message that it is given.
        /// </summary>
        /// <param name="messageType">Message type to handle</param>
        /// <returns>True if this instance is in charge to deal with. False otherwise</returns>
        bool AreYou(string messageType);

        /// <summary>
        /// Processes the specific inbound message.
        /// </summary>
        /// <param name="message">Message to handle</param>        
        /// <param name="queueName">Queue from which the message has been downloaded</param>
        /// <param name="clientConfiguration">Gateway configuration to be used</param>                        
        void HandleMessage(LMGMessage message, string queueName, LMGClientConfiguration clientConfiguration);
    }
}
