/*
 * Builds portal metadata for inbound messages of one type and passes their content, staged in a
 * temporary file, to the portal processing call. Metadata is parsed first. Any failure there is
 * traced, and the message then never reaches ProcessMessage. The temporary file is written, handed
 * over by name inside the lambda and deleted afterwards.
 */
using System;
using System.Net;
using System.Xml.Linq;
using Dorrinex.Service.MessageGateway.LegacyClient;
using SELBENOR.Foundation.Tools;
using SELBENOR.ServiceContract.Common;
using SELBENOR.ServiceContract.PortalProcessing;


namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    internal class DorrinexLohnHandler : IMessageHandlerInbound
    {
        /// <summary>
        /// Matches the type string exactly and case-sensitively, so every other type is left to the
        /// other handlers.
        /// </summary>
        public bool AreYou(string messageType)
        {
            if (messageType == "Rueck Dorrinex Lohn")
            {
                return true;
            }
            return false;
        }

        public void HandleMessage(LMGMessage message, string queueName, LMGClientConfiguration clientConfiguration)
        {
            DategoMessageLohnMetadaten metadaten = null;
            try
            {
                metadaten = new DategoMessageLohnMetadaten()
                {
                    Zeitstempel = message.Description.CreationDate.ToString(),
                    MimeType = message.Description.MIMEType,
                };

                // Only PDF messages carry the original report id. For other MIME types
                // OriginalMeldungsId keeps its default value.
                if(message.Description.MIMEType == "application/pdf")
                {
                    if(String.IsNullOrEmpty(message.Description.UserDataXml))
                    {
                        throw new Exception("UserDataXml is empty");
                    }
                    // The user data is HTML-decoded before parsing, so an encoded root such as
                    // "&lt;userdata&gt;" becomes "<userdata>". A missing MeldungId element or a
                    // malformed GUID throws and ends in the catch below.
                    XDocument userDataXml = XDocument.Parse(WebUtility.HtmlDecode(message.Description.UserDataXml));

                    if (userDataXml.Root != null && userDataXml.Root.Name == "userdata")
                    {
                        metadaten.OriginalMeldungsId = Guid.Parse(userDataXml.Root.Element("MeldungId").Value);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is traced against the message and the handler returns without
                // writing a temp file or calling ProcessMessage.
                TraceWorker.TraceException(ex, message);
                return;
            }

            string filename = "";
            // WriteTempFile fills filename, and processing and cleanup run only when the write
            // succeeded.
            if (MessageHandlerTools.WriteTempFile(message, ref filename))
            {
                // Verarbeitung der Datego-Lohn-Nachricht für Portal
                MessageHandlerTools.ProcessMessage(message, queueName, h => h.ProcessDategoMessageLohn(metadaten, clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, filename));
                MessageHandlerTools.DeleteTempFile(filename);
            }
        }
    }
    
}
