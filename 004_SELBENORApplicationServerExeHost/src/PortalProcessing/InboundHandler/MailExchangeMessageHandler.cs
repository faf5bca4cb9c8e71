/*
 * Handles "MailExchange" messages. The content is a zip archive holding an index entry,
 * content.xml, which is a serialized MailExchange with one or more mail messages, plus attachment
 * files. Each mail message is repacked into its own zip with its referenced attachments and a
 * content.xml holding only that message. That zip is saved to a temp file and passed to
 * ProcessPortalnachricht. The loop stops after the first message whose processing reports Failed.
 * Each temp file is deleted in a finally block. The instance fields are overwritten by every
 * HandleMessage call and carry the unpacked entries from the read step to the repacking step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Dorrinex.Service.MessageGateway.LegacyClient;

using Ionic.Zip;

using SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler.Internals;
using SELBENOR.Foundation.Tools;
using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    internal class MailExchangeMessageHandler : IMessageHandlerInbound
    {
        /// <summary>
        /// Used both to find the index in the incoming archive and as the entry name of the index
        /// in each repacked archive.
        /// </summary>
        private const string IndexFilename = "content.xml";
        /// <summary>
        /// Set from the description's NetworkMemberId at the start of each HandleMessage.
        /// </summary>
        private Guid _currentMemberId;
        /// <summary>
        /// Maps each zip entry name, exactly as stored in the archive, to an in-memory stream of
        /// its extracted bytes. Attachment source values are looked up against these keys.
        /// </summary>
        private Dictionary<string, Stream> _currentFiles;

        public bool AreYou(string messageType)
        {
            if (messageType == "MailExchange")
            {
                return true;
            }

            return false;
        }

        public void HandleMessage(LMGMessage message, string queueName, LMGClientConfiguration clientConfiguration)
        {
            // The size is logged in megabytes with two decimals; for example, 3,145,728 bytes
            // gives 3.00.
            Traces.Default.Trace(TraceEventType.Information, TraceMessage.Build("MailExchangeMessageHandler", $"MailExchangeMessageHandler {message.Description.MessageId} -> {message.Content.Length / (1024.0 * 1024.0):0.00} MB", null));
            try
            {
                // An invalid NetworkMemberId throws before anything is unpacked and is traced by
                // the outer catch.
                this._currentMemberId = Guid.Parse(message.Description.NetworkMemberId);
                this._currentFiles = GetFilesFromContent(message.Content);
                // Without the index there is nothing to split, so the whole message is rejected
                // through the outer catch.
                if (!this._currentFiles.ContainsKey(IndexFilename))
                {
                    throw new ApplicationException($"MailExchangeMessageHandler: missing {IndexFilename}!");
                }
                var mailExchange = DeserializeMessageObject(this._currentFiles[IndexFilename]);
                if (mailExchange.message.Length > 0)
                {
                    foreach (var msg in mailExchange.message)
                    {
                        Traces.Default.Trace(TraceEventType.Information, TraceMessage.Build("MailExchangeMessageHandler", $"MailExchangeMessageHandler: Processing MailExchangeMessage: Id={msg.id}; Subject={msg.subject}; RecieverId={msg.recipient[0].id}; RecieverOrganizationId={msg.recipient[0].organizationId}", null));
                        // Each mail message gets a fresh temp path, so no archive is overwritten
                        // by the next message.
                        var filename = MessageHandlerTools.GetTempFileName("tmp");
                        try
                        {
                            // Erzeuge ZIP für diese Nachricht
                            using (var zip = new ZipFile(System.Text.Encoding.UTF8))
                            {
                                // Suche Attachments und füge diese dem Zip hinzu
                                if (msg.attachment != null)
                                {
                                    foreach (var attachment in msg.attachment)
                                    {
                                        // An attachment whose source matches no entry in the
                                        // incoming archive is left out silently. A matching one is
                                        // stored under the same name.
                                        if (this._currentFiles.ContainsKey(attachment.source))
                                        {
                                            var stream = this._currentFiles[attachment.source];
                                            // Streams are shared across all mail messages, and
                                            // extraction leaves them positioned at the end.
                                            // Rewinding lets an attachment referenced by several
                                            // messages be written in full each time.
                                            stream.Seek(0, SeekOrigin.Begin);
                                            Traces.Default.TraceInformation("MailExchangeMessageHandler: Adding Attachment Name={0}", attachment.source);
                                            zip.AddEntry(attachment.source, stream);
                                        }
                                    }
                                }

                                // Serialisiere die MailExchangeMessage und füge die Aktuelle Messages-Datei dem Zip Hinzu
                                var singleMessageExchange = new MailExchange() { message = new MailExchangeMessage[] { msg } };
                                using (var ms = new MemoryStream())
                                {
                                    Traces.Default.TraceInformation("MailExchangeMessageHandler: SerializeMessageObject Id={0}", singleMessageExchange.message[0].id);
                                    // The single-message index is written without an XML
                                    // declaration and without namespaces, as set up in
                                    // SerializeMessageObject.
                                    SerializeMessageObject(singleMessageExchange, ms);
                                    // Rewind so the zip reads the serialized index from the start.
                                    ms.Seek(0, SeekOrigin.Begin);
                                    // The save happens inside this using block, so ms is still
                                    // open when the archive reads it.
                                    zip.AddEntry(IndexFilename, ms);

                                    // Schreibe ZIP für diese Message
                                    zip.Save(filename);
                                }
                            }

                            // Verarbeite diese Message
                            if (File.Exists(filename))
                            {
                                Traces.Default.Trace(TraceEventType.Information, TraceMessage.Build("MailExchangeMessageHandler", $"MailExchangeMessageHandler: Processing File filename={filename}", null));
                                var metaData = new PortalnachrichtMetadaten();
                                metaData.Betreff = msg.subject;
                                // An empty id, sender id or sender organization id leaves the
                                // corresponding metadata property at its default. A non-empty
                                // invalid value throws and ends the loop through the outer catch.
                                if (!String.IsNullOrEmpty(msg.id))
                                {
                                    metaData.Id = Guid.Parse(msg.id);
                                }
                                if (!String.IsNullOrEmpty(msg.sender.id))
                                {
                                    metaData.SenderNetworkMemberId = Guid.Parse(msg.sender.id);
                                }
                                if (!String.IsNullOrEmpty(msg.sender.organizationId))
                                {
                                    metaData.SenderOrganizationId = Guid.Parse(msg.sender.organizationId);
                                }
                                metaData.Text = msg.body;

                                MessageHandlerTools.ProcessMessage(message, queueName, (h) =>
                                {
                                    return h.ProcessPortalnachricht(metaData, clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, filename);
                                });
                                // The remaining mail messages are skipped after a failure.
                                // Messages already processed stay processed, and the finally block
                                // still deletes this temp file.
                                if (message.HandlerResult == HandlerResultType.Failed)
                                {
                                    break;
                                }
                            }
                        }
                        finally
                        {
                            // Lösche temporäre Datei
                            MessageHandlerTools.DeleteTempFile(filename);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceWorker.TraceException(ex, message);
            }
        }

        /// <summary>
        /// Every entry is extracted fully into memory, so memory use grows with the uncompressed
        /// archive size. A duplicate entry name makes Dictionary.Add throw. The returned streams
        /// are left positioned at their end, which is why callers seek before reading.
        /// </summary>
        private static Dictionary<string, Stream> GetFilesFromContent(byte[] content)
        {
            var fileDict = new Dictionary<string, Stream>();

            // der Content ist eine Zip-Datei, aus der alle Entries in einen Dictionary-Eintrag gewandelt werden
            using (var zipMessageFile = ZipFile.Read(new MemoryStream(content)))
            {
                foreach (var ze in zipMessageFile)
                {
                    Traces.Default.TraceInformation("Part: {0}", ze.FileName);
                    var elem = new MemoryStream();
                    ze.Extract(elem);
                    fileDict.Add(ze.FileName, elem);
                }
            }

            return fileDict;
        }

        /// <summary>
        /// Rewinds first because the stream comes from GetFilesFromContent positioned at its end.
        /// </summary>
        private static MailExchange DeserializeMessageObject(Stream content)
        {
            content.Seek(0, SeekOrigin.Begin);
            var xmlserializer = new XmlSerializer(typeof(MailExchange));

            using (var xmlreader = XmlReader.Create(content))
            {
                return xmlserializer.Deserialize(xmlreader) as MailExchange;
            }
        }

        private static void SerializeMessageObject(MailExchange mailExchange, Stream content)
        {
            var xmlserializer = new XmlSerializer(typeof(MailExchange));
            var xmlwriterSettings = new XmlWriterSettings()
            {
                // Workaround für falsche XML-Serialisierung: das OmitXmlDeclaration-Flag muss true sein, sonst wird falsche Serialisierung der UNICODE-Daten erzeugt (FieldName statt 1234)
                OmitXmlDeclaration = true
            };
            var ns = new XmlSerializerNamespaces();
            ns.Add("", ""); // Keine Namespaces 

            // XmlWriterSettings leaves CloseOutput false by default, so disposing the writer keeps
            // the caller's stream open. HandleMessage relies on this to rewind the stream and add
            // it to the zip.
            using (var xmlwriter = XmlWriter.Create(content, xmlwriterSettings))
            {
                xmlserializer.Serialize(xmlwriter, mailExchange, ns);
                xmlwriter.Flush();
            }
        }
    }
}
