/*
 * Handles both return tax message types. It builds DategoMessageMetadaten from the creation
 * timestamp and the MIME type, writes the content to a temp file and passes both to
 * ProcessDategoMessage. PDF messages must also carry user data XML, which supplies the report id,
 * an optional assessment date and the tax number. Any failure while reading the header is traced
 * and the message is dropped.
 */
using System;
using System.Net;
using System.Xml.Linq;

using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    class DorrinexSteuerHandler : IMessageHandlerInbound
    {
        #region Constructors


        #endregion

        #region IMessageHandlerInbound Members

        public bool AreYou(string messageType)
        {
            if (messageType == "Rueck Dorrinex Steuern")
            {
                return true;
            }
            if (messageType == "Rueck Dorrinex Steuerbescheid")
            {
                return true;
            }

            return false;
        }

        public void HandleMessage(LMGMessage message, string queueName, Dorrinex.Service.MessageGateway.LegacyClient.LMGClientConfiguration clientConfiguration)
        {
            DategoMessageMetadaten metadaten = null;
            try
            {
                // The timestamp is stored as text, formatted by CreationDate.ToString in the
                // current culture.
                metadaten = new DategoMessageMetadaten { Zeitstempel = message.Description.CreationDate.ToString(), MimeType = message.Description.MIMEType};
                if (message.Description.MIMEType == "application/pdf")
                {
                    if (string.IsNullOrEmpty(message.Description.UserDataXml))
                    {
                        throw new Exception("UserDataXml is empty");
                    }
                    // The user data arrives HTML-encoded and is decoded before it is parsed, so an
                    // entity such as "&lt;userdata&gt;" becomes real XML.
                    var uData = XDocument.Parse(WebUtility.HtmlDecode(message.Description.UserDataXml));
                    // A root with any name other than "userdata" leaves the id and other fields
                    // unset, and the message is still processed.
                    if (uData.Root != null && uData.Root.Name == "userdata")
                    {
                        // MeldungId is mandatory: if the element is missing, .Value throws, and a
                        // value that is not a GUID fails Guid.Parse. Both cases are caught, and
                        // the message is dropped.
                        metadaten.Id = Guid.Parse(uData.Root.Element("MeldungId").Value);
                        if (uData.Root.Element("Bescheiddatum") != null)
                        {
                            // The date must be exactly eight digits, year then month then day; any
                            // other form throws and drops the message.
                            metadaten.Bescheiddatum = DateTime.ParseExact(uData.Root.Element("Bescheiddatum").Value, "yyyyMMdd", null);
                        }

                        metadaten.Steuernummer = uData.Root.Element("Steuernummer")?.Value;
                    }
                }
            }
            catch (Exception e)
            {
                TraceWorker.TraceException(e,message);
                return;
            }

            var filename = "";
            // Messages that are not PDF reach this point with only the timestamp and MIME type
            // set.
            if (MessageHandlerTools.WriteTempFile(message, ref filename))
            {
                MessageHandlerTools.ProcessMessage(message, queueName, h => h.ProcessDategoMessage(metadaten, clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, filename));
                MessageHandlerTools.DeleteTempFile(filename);
            }
        }

        #endregion
    }
}
