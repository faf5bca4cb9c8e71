using Dorrinex.Service.MessageGateway.LegacyClient;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    /// <summary>
    /// Handler class for messages about the processing status of automated signatures
    /// </summary>
    class SignatureNotificationHandler : IMessageHandlerInbound
    {
        /// <summary>
        /// Determines whether this instance handles the message.
        /// </summary>
        /// <param name="messageType">Request type</param>
        public bool AreYou(string messageType)
        {
            return messageType == "SignatureNotification";
        }

        /// <summary>
        /// Routes the message to the appropriate processor and conducts post-processing
        /// </summary>
        /// <param name="message">LMG message</param>
        /// <param name="queueName">Message queue name</param>
        /// <param name="clientConfiguration">Connected LMG client</param>
        public void HandleMessage(LMGMessage message, string queueName, LMGClientConfiguration clientConfiguration)
        {
            // An empty name lets WriteTempFile pick the path and return it through ref.
            string tempFileName = "";
            if (MessageHandlerTools.WriteTempFile(message, ref tempFileName) == false)
            {
                return;
            }

            // Processing receives the file path rather than the content, so the file has to exist
            // until this call returns.
            MessageHandlerTools.ProcessMessage(message, queueName, h => h.ProcessSignatureNotificationEvent(clientConfiguration._ApplicationData, clientConfiguration._ClientType,
                message.MessageId, tempFileName));
            // Not in a finally block: if ProcessMessage throws, the temp file is left behind.
            MessageHandlerTools.DeleteTempFile(tempFileName);
        }
    }
}
