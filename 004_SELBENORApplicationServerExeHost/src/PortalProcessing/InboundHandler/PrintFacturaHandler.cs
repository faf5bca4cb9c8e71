/*
 * Handles inbound "rueck_printfaktura" messages. It reads the organization id, network member id
 * and creation date from the message description into print-service invoice metadata. It then
 * writes the message to a temporary file and hands both to ProcessDruckdienstleisterFakturaDaten
 * through MessageHandlerTools.ProcessMessage.
 */
using Dorrinex.Service.MessageGateway.LegacyClient;
using SELBENOR.ServiceContract.PortalProcessing;
using System;
using System.IO;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    class PrintFacturaHandler : IMessageHandlerInbound
    {
        public bool AreYou(string messageType)
        {
            if (messageType == "rueck_printfaktura")
            {
                return true;
            }
            return false;
        }

        public void HandleMessage(LMGMessage message, string queueName, LMGClientConfiguration clientConfiguration)
        {
            //was lesen wir aus den Daten raus?
            DruckdienstleisterFakturaInfo metadaten = null;
            try
            {
                //metadaten lesen - falls die nicht  lesbar sind, kann die nachricht weitergegeben werden 
                metadaten = new DruckdienstleisterFakturaInfo();
                // The Guid constructor throws on a null or malformed id. The catch below traces
                // that and returns, so handling ends before a temp file exists.
                metadaten.OrganizationId = new Guid(message.Description.OrganizationId);
                metadaten.NetworkMemberId = new Guid(message.Description.NetworkMemberId);
                metadaten.CreationDate = message.Description.CreationDate;
                // An all-zero organization id parses without error but is rejected here. An
                // all-zero network member id is let through.
                if (metadaten.OrganizationId == Guid.Empty)
                {
                    throw new Exception("PrintFacturaHandler: Could not determine print factura data");
                }
            }
            catch (Exception e)
            {
                TraceWorker.TraceException(e, message);
                return;
            }

            string filename = Path.GetTempFileName();
            // The temp file is deleted only after a successful write, and only once ProcessMessage
            // has returned.
            if (MessageHandlerTools.WriteTempFile(message, ref filename))
            {
                MessageHandlerTools.ProcessMessage(message, queueName, 
                    h => h.ProcessDruckdienstleisterFakturaDaten(metadaten, clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, filename));
                MessageHandlerTools.DeleteTempFile(filename);
            }
        }
    }
}
