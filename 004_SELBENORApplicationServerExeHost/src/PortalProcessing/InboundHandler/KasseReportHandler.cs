/*
 * Handles "Kasse Report" messages. It reads a description, a booking month and a file name from
 * the user-data XML and builds portal metadata with fixed type values. It then writes the content
 * to a temp file, calls ProcessKassenbuchReport with it and deletes the file. Any exception in
 * this sequence, including a missing XML element or an invalid receiver id, is traced and ends
 * handling.
 */
using System;
using System.Xml.Linq;

using Dorrinex.Service.MessageGateway.LegacyClient;

using SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler.Internals;
using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    internal class KasseReportHandler : IMessageHandlerInbound
    {
        public bool AreYou(string messageType)
        {
            // Exact, case-sensitive match including the spaces.
            if (messageType == "Kasse Report")
            {
                return true;
            }

            return false;
        }

        public void HandleMessage(LMGMessage message, string queueName, LMGClientConfiguration clientConfiguration)
        {
            PortaldatenMetadaten metaData = null;

            try
            {
                var xml = XDocument.Parse(message.Description.UserDataXml);
                // A missing element makes .Value throw a NullReferenceException, which the catch
                // below traces; none of these elements is optional.
                string beschreibung = xml.Root.Element("Beschreibung").Value;
                DateTime datum = DateTime.MinValue;
                var buchungsmonat = xml.Root.Element("Buchungsmonat").Value;
                // Buchungsmonat is expected as month.year: the text before the first dot is the
                // month and the next segment is the year. Periode becomes the first day of that
                // month. A value without a dot throws, and further segments are ignored. A month
                // outside 1 to 12 makes the DateTime constructor throw.
                var m = int.Parse(buchungsmonat.Split('.')[0]);
                var y = int.Parse(buchungsmonat.Split('.')[1]);
                datum = new DateTime(y, m, 1);
                // The file name from the XML becomes Notiz. In the metadata below, OrganizationId
                // and NetworkMemberId are both the receiver id from the description.
                string filename = xml.Root.Element("filename").Value;

                //Portaldaten-Metadaten
                metaData = new PortaldatenMetadaten()
                {
                    OrganizationId = Guid.Parse(message.Description.ReceiverNetworkMemberId),
                    NetworkMemberId = Guid.Parse(message.Description.ReceiverNetworkMemberId),
                    NetworkMemberType = "client_postmaster",
                    Operation = "create",
                    Betreff = "Bericht " + beschreibung,
                    Erstellung = DateTime.Now,
                    Periode = datum,
                    Id = Guid.NewGuid(),
                    MessageType = "kasse",
                    Sachbereich = "1",
                    Notiz = filename,
                    UserDataXml = message.Description.UserDataXml
                };

                //Process-Methode aufrufen
                string tempMessageContentFilePath = "";
                // If writing the temp file fails, the report is not processed and HandlerResult is
                // not set here.
                if (MessageHandlerTools.WriteTempFile(message, ref tempMessageContentFilePath))
                {
                    MessageHandlerTools.ProcessMessage(message, queueName, (h) =>
                    {
                        return h.ProcessKassenbuchReport(metaData, clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, tempMessageContentFilePath);
                    });
                    MessageHandlerTools.DeleteTempFile(tempMessageContentFilePath);
                }
            }
            catch (Exception ex)
            {
                TraceWorker.TraceException(ex, message);
            }
        }
    }
}
