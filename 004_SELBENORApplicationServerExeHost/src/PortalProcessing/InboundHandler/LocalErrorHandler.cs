/*
 * Handles "localerror" messages, which report an error about an earlier message. Ids and the
 * description come from the message description. Details of the original message and the error
 * texts are parsed from the content as UTF-8 XML. The content is then written to a temp file and
 * passed to ProcessLocalError, and the temp file is deleted afterwards. Invalid GUIDs or XML are
 * traced and stop handling.
 */
using System;
using System.Text;
using System.Xml.Linq;

using Dorrinex.Service.MessageGateway.LegacyClient;

using SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler.Internals;
using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    internal class LocalErrorHandler : IMessageHandlerInbound
    {
        public bool AreYou(string messageType)
        {
            if (messageType == "localerror")
            {
                return true;
            }

            return false;
        }

        public void HandleMessage(LMGMessage message, string queueName, LMGClientConfiguration clientConfiguration)
        {
            LocalErrorMetadaten metadaten = null;

            try
            {
                //Portaldaten-Metadaten
                metadaten = new LocalErrorMetadaten()
                {
                    OrganizationId = Guid.Parse(message.Description.OrganizationId),
                    MessageId = Guid.Parse(message.Description.MessageId),
                    Description = message.Description.Description,
                    OriginalMessageId = Guid.Parse(message.Description.OriginalMessageId),
                };

                // The content is read twice: parsed here as XML for the fields below, and later
                // written unchanged to the temp file.
                var xml = XDocument.Parse(Encoding.UTF8.GetString(message.Content));
                // Every detail element is optional: a missing element yields "" rather than an
                // exception.
                metadaten.OriginalMessageType = xml.Root.Element("OriginalMessageType")?.Value ?? "";
                metadaten.OriginalDescription = xml.Root.Element("OriginalDescription")?.Value ?? "";
                metadaten.OriginalCreationDate = xml.Root.Element("OriginalCreationDate")?.Value ?? "";
                metadaten.UserErrorText = xml.Root.Element("UserErrorText")?.Value ?? "";
                metadaten.TechnicalErrorText = xml.Root.Element("TechnicalErrorText")?.Value ?? "";

                //Process-Methode aufrufen
                string filename = "";
                // When the temp file cannot be written, ProcessLocalError is not called.
                if (MessageHandlerTools.WriteTempFile(message, ref filename))
                {
                    MessageHandlerTools.ProcessMessage(message, queueName, (h) =>
                    {
                        return h.ProcessLocalError(metadaten, clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, filename);
                    });
                    MessageHandlerTools.DeleteTempFile(filename);
                }
            }
            catch (Exception ex)
            {
                TraceWorker.TraceException(ex, message);
            }
        }
    }
}
