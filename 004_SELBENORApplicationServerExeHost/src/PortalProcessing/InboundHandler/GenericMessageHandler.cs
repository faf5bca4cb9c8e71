/*
 * Handles inbound messages of type "generic". A multipart message is collected part by part until
 * its content is complete, and that content then replaces the message content. Portal metadata is
 * built from the description's user-data XML, the content is written to a temp file, and
 * ProcessPortalDaten on the dynamically loaded processor is run with that file. The temp file is
 * deleted afterwards. Errors while joining parts or reading the XML are traced and end handling at
 * once.
 */
using System;
using System.IO;
using System.Xml.Linq;

using Dorrinex.Service.MessageGateway.LegacyClient;

using SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler.Internals;
using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    internal class GenericMessageHandler : IMessageHandlerInbound
    {
        /// <summary>
        /// Dispatch test: true only for the exact, case-sensitive string "generic".
        /// </summary>
        public bool AreYou(string messageType)
        {
            if (messageType == "generic")
            {
                return true;
            }

            return false;
        }

        public void HandleMessage(LMGMessage message, string queueName, LMGClientConfiguration clientConfiguration)
        {
            PortaldatenMetadaten usermetadata = null;

            try
            {
                // Plain single messages skip this block and use their content as it arrived.
                if (MultipartMessage.IsMultipartMessage(message.Description))
                {
                    using (var part = MultipartMessage.ProcessPart(message.Description, message.Content))
                    {
                        // Until the last part arrives, each part is marked successful and handling
                        // stops here. The business processing runs once, for the part that
                        // completes the content.
                        if (part.ContentCompleted == false)
                        {
                            message.HandlerResult = HandlerResultType.Successfull;
                            return;
                        }
                        // The joined content is read back into the message so the later temp-file
                        // write sees the whole payload. The joined file is then removed here,
                        // before the part object is disposed.
                        message.Content = File.ReadAllBytes(part.ContentFullPath);
                        if (File.Exists(part.ContentFullPath))
                        {
                            File.Delete(part.ContentFullPath);
                        }
                    }
                }

                // Throws on malformed XML or on a present but unparsable GUID or date element; the
                // catch below traces it.
                usermetadata = ReadUserDataXml(message.Description.UserDataXml);
                // A receiver id on the description overrides any networkmemberid taken from the
                // XML. An invalid value throws and is traced.
                if (!string.IsNullOrEmpty(message.Description.ReceiverNetworkMemberId))
                {
                    usermetadata.NetworkMemberId = Guid.Parse(message.Description.ReceiverNetworkMemberId);
                }
            }
            catch (Exception ex)
            {
                TraceWorker.TraceException(ex, message);
                return;
            }

            string filename = "";
            // An empty filename makes WriteTempFile choose a fresh temp path. If the write fails
            // it returns false and nothing is processed.
            if (MessageHandlerTools.WriteTempFile(message, ref filename))
            {
                MessageHandlerTools.ProcessMessage(message, queueName, (h) =>
                {
                    return h.ProcessPortalDaten(usermetadata, clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, filename);
                });
                // Runs whatever result the processor reported, so the temp file never outlives
                // this call unless deletion itself fails.
                MessageHandlerTools.DeleteTempFile(filename);
            }
        }

        /// <summary>
        /// Only direct children of the root element are read, and their names are case-sensitive.
        /// Each value is trimmed. A missing GUID element gives Guid.Empty, a missing text element
        /// gives "", a missing createdon or appointment gives today's date, and a missing
        /// fiscalperiod gives null. Present values that do not parse throw, and dates are converted
        /// with the current culture.
        /// </summary>
        private PortaldatenMetadaten ReadUserDataXml(string userDataXml)
        {
            var usermetadata = new PortaldatenMetadaten();

            XDocument xml;
            using (var tr = new StringReader(userDataXml))
            {
                xml = XDocument.Load(tr);
            }
            usermetadata.UserDataXml = userDataXml;
            usermetadata.NetworkMemberId = xml.Root.Element("networkmemberid") != null ? Guid.Parse(xml.Root.Element("networkmemberid").Value.Trim()) : Guid.Empty;
            usermetadata.OrganizationId = xml.Root.Element("organizationid") != null ? Guid.Parse(xml.Root.Element("organizationid").Value.Trim()) : Guid.Empty;
            usermetadata.ExternalKey = xml.Root.Element("externalkey") != null ? xml.Root.Element("externalkey").Value.Trim() : "";
            usermetadata.Id = xml.Root.Element("id") != null ? Guid.Parse(xml.Root.Element("id").Value.Trim()) : Guid.Empty;
            usermetadata.NetworkMemberType = xml.Root.Element("networkmembertype") != null ? xml.Root.Element("networkmembertype").Value.Trim() : "";
            usermetadata.MessageType = xml.Root.Element("messagesubtype") != null ? xml.Root.Element("messagesubtype").Value.Trim() : "";
            usermetadata.Operation = xml.Root.Element("operation") != null ? xml.Root.Element("operation").Value.Trim() : "";
            usermetadata.Sachbereich = xml.Root.Element("project") != null ? xml.Root.Element("project").Value.Trim() : "";
            usermetadata.Betreff = xml.Root.Element("subject") != null ? xml.Root.Element("subject").Value.Trim() : "";
            // memo is preferred; if it is absent, a Description element is used instead, and if
            // both are absent the note is "".
            usermetadata.Notiz = xml.Root.Element("memo") != null ? xml.Root.Element("memo").Value.Trim() : (xml.Root.Element("Description") != null ? xml.Root.Element("Description").Value.Trim() : "");
            usermetadata.Erstellung = xml.Root.Element("createdon") != null ? Convert.ToDateTime(xml.Root.Element("createdon").Value.Trim()) : DateTime.Today;
            if (xml.Root.Element("appointment") != null)
            {
                usermetadata.Termin = Convert.ToDateTime(xml.Root.Element("appointment").Value.Trim());
            }
            else
            {
                usermetadata.Termin = DateTime.Today;
            }
            if (xml.Root.Element("fiscalperiod") != null)
            {
                usermetadata.Periode = Convert.ToDateTime(xml.Root.Element("fiscalperiod").Value.Trim());
            }
            else
            {
                usermetadata.Periode = null;
            }
            return usermetadata;
        }
    }
}
