/*
 * Opens a zipped CommunicationEvent payload, copies the first entry named content.xml (matched
 * case-insensitively) to a temp file, and passes that path to ProcessCommunicationEvent. The file
 * is deleted afterwards; exceptions are not caught here.
 */
using System.IO;
using Ionic.Zip;
using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    class CommunicationEventHandler : IMessageHandlerInbound
    {
        #region IMessageHandlerInbound Members

        public bool AreYou(string messageType)
        {
            return messageType == "CommunicationEvent";
        }

        public void HandleMessage(LMGMessage message, string queueName, Dorrinex.Service.MessageGateway.LegacyClient.LMGClientConfiguration clientConfiguration)
        {
            // Stays empty when the archive has no content.xml. ProcessCommunicationEvent is then
            // still called, with an empty path.
            var filename = string.Empty;

            try
            {
                using (var zip = ZipFile.Read(new MemoryStream(message.Content)))
                {
                    foreach (var entry in zip)
                    {
                        if (entry.FileName.ToLower() == @"content.xml")
                        {
                            filename = Path.GetTempFileName();

                            using (var file = new FileStream(filename, FileMode.Create, FileAccess.Write))
                            {
                                entry.Extract(file);
                                // Leaves the loop after the first match; the using block closes
                                // the file first.
                                break;
                            }
                        }
                    }
                }

                MessageHandlerTools.ProcessMessage(message, queueName,
                    h => h.ProcessCommunicationEvent(clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, filename));
            }
            finally
            {
                // Only a file that was actually created is deleted.
                if (!string.IsNullOrEmpty(filename))
                {
                    MessageHandlerTools.DeleteTempFile(filename);
                }
            }
        }

        #endregion
    }
}
