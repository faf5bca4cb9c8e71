/*
 * Writes an "out document uploads" message to a temp file, passes the path to
 * ProcessDocumentUploadEvent and then deletes the file. If WriteTempFile fails, nothing is
 * processed.
 */
using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    class DocumentUploadEventHandler : IMessageHandlerInbound
    {
        #region IMessageHandlerInbound Members

        public bool AreYou(string messageType)
        {
            return messageType == "out document uploads";
        }

        public void HandleMessage(LMGMessage message, string queueName, Dorrinex.Service.MessageGateway.LegacyClient.LMGClientConfiguration clientConfiguration)
        {
            var filename = "";
            if (MessageHandlerTools.WriteTempFile(message, ref filename))
            {
                MessageHandlerTools.ProcessMessage(message, queueName,
                    h => h.ProcessDocumentUploadEvent(clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, filename));

                MessageHandlerTools.DeleteTempFile(filename);
            }
        }

        #endregion
    }
}
