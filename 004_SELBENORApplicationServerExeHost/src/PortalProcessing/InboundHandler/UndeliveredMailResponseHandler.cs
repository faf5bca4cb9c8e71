using System.IO;
using Dorrinex.Service.MessageGateway.LegacyClient;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    /// <summary>
    /// Handler class for messages with mail dispatch status responses
    /// </summary>
    class UndeliveredMailResponseHandler : IMessageHandlerInbound
    {
        /// <summary>
        /// Determines whether this instance handles the message.
        /// </summary>
        /// <param name="messageType">Request type</param>
        public bool AreYou(string messageType)
        {
            // Matches the request type exactly and case-sensitively.
            return messageType == "UndeliveredMailResponse";
        }

        /// <summary>
        /// Routes the message to the appropriate processor and conducts post-processing
        /// </summary>
        /// <param name="message">LMG message</param>
        /// <param name="queueName">Message queue name</param>
        /// <param name="clientConfiguration">Connected LMG client</param>
        public void HandleMessage(LMGMessage message, string queueName, LMGClientConfiguration clientConfiguration)
        {
            // GetTempFileName already creates an empty file, so the finally block has something to
            // delete even if the write fails.
            var tempFileName = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(tempFileName, message.Content);
                MessageHandlerTools.ProcessMessage(message, queueName, h => h.ProcessUndeliveredMailResponseEvent(clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, tempFileName));
            }
            finally
            {
                // Cleanup runs even when processing throws.
                if (!string.IsNullOrEmpty(tempFileName))
                {
                    MessageHandlerTools.DeleteTempFile(tempFileName);
                }
            }
        }
    }
}
