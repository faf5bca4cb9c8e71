/*
 * Writes the raw DigitalTaxFileEvent payload to a temp file, passes the path to
 * ProcessDigitalTaxFileEvent and deletes the file even when processing throws. Exceptions are left
 * to the caller.
 */
using System.IO;

using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    class DigitalTaxFileEventHandler : IMessageHandlerInbound
    {
        #region IMessageHandlerInbound Members

        public bool AreYou(string messageType)
        {
            return messageType == "DigitalTaxFileEvent";
        }

        public void HandleMessage(LMGMessage message, string queueName, Dorrinex.Service.MessageGateway.LegacyClient.LMGClientConfiguration clientConfiguration)
        {
            // GetTempFileName has already created the file here, so the finally block always has
            // something to delete.
            var filename = Path.GetTempFileName();

            try
            {
                File.WriteAllBytes(filename, message.Content);

                MessageHandlerTools.ProcessMessage(message, queueName,
                    h => h.ProcessDigitalTaxFileEvent(clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, filename));
            }
            finally
            {
                if (!string.IsNullOrEmpty(filename))
                {
                    MessageHandlerTools.DeleteTempFile(filename);
                }
            }
        }

        #endregion
    }
}
