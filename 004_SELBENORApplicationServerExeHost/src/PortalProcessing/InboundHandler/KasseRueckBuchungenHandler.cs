/*
 * Handles "Kasse Rueck Buchungen" messages, which always arrive through the multipart path. Until
 * all parts are present, each part is acknowledged as successful. Once the content is complete,
 * metadata of type "onlinefibu" is built from the user-data XML, and ProcessPortalDaten receives
 * the joined file's path directly instead of a temp copy. Any exception is traced.
 */
using System;
using System.Xml.Linq;

using Dorrinex.Service.MessageGateway.LegacyClient;

using SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler.Internals;
using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    internal class KasseRueckBuchungenHandler : IMessageHandlerInbound
    {
        public bool AreYou(string messageType)
        {
            if (messageType == "Kasse Rueck Buchungen")
            {
                return true;
            }

            return false;
        }

        public void HandleMessage(LMGMessage message, string queueName, LMGClientConfiguration clientConfiguration)
        {
            PortaldatenMetadaten metadaten = null;

            try
            {
                // There is no IsMultipartMessage check here, unlike GenericMessageHandler: every
                // message goes through ProcessPart.
                using (var multipartMessage = MultipartMessage.ProcessPart(message.Description, message.Content))
                {
                    // Only the part that completes the content goes on to be processed.
                    if (multipartMessage.ContentCompleted == false)
                    {
                        message.HandlerResult = HandlerResultType.Successfull;
                        return;
                    }
                    var xml = XDocument.Parse(message.Description.UserDataXml);
                    string beschreibung = xml.Root.Element("Beschreibung").Value;
                    DateTime datum = DateTime.MinValue;
                    // Same month.year format as in KasseReportHandler: text before the first dot
                    // is the month, the next segment is the year, and Periode is the first of that
                    // month.
                    var buchungsmonat = xml.Root.Element("Buchungsmonat").Value;
                    var m = int.Parse(buchungsmonat.Split('.')[0]);
                    var y = int.Parse(buchungsmonat.Split('.')[1]);
                    datum = new DateTime(y, m, 1);

                    // Betreff is the description as given, without the "Bericht " prefix that
                    // KasseReportHandler adds.
                    metadaten = new PortaldatenMetadaten()
                    {
                        OrganizationId = Guid.Parse(message.Description.ReceiverNetworkMemberId),
                        NetworkMemberId = Guid.Parse(message.Description.ReceiverNetworkMemberId),
                        NetworkMemberType = "client_postmaster",
                        Operation = "create",
                        Betreff = beschreibung,
                        Erstellung = DateTime.Now,
                        Periode = datum,
                        Id = Guid.NewGuid(),
                        MessageType = "onlinefibu",
                        Sachbereich = "1",
                        UserDataXml = message.Description.UserDataXml
                    };

                    // This call sits inside the using block, so it runs before the part object is
                    // disposed and while its ContentFullPath is still in use.
                    MessageHandlerTools.ProcessMessage(message, queueName, (h) =>
                    {
                        return h.ProcessPortalDaten(metadaten, clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, multipartMessage.ContentFullPath);
                    });
                }
            }
            catch (Exception ex)
            {
                TraceWorker.TraceException(ex, message);
            }
        }
    }
}
