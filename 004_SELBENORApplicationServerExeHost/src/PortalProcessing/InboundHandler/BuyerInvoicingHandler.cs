/*
 * Handles inbound gateway messages of type "BuyerInvoicing". It builds invoicing metadata from the
 * message description, writes the message to a temporary file, and passes both to
 * ProcessBuyerInvoicing through MessageHandlerTools.ProcessMessage. If reading the metadata
 * throws, the exception is traced and handling ends before any file is written.
 */
using Dorrinex.Service.MessageGateway.LegacyClient;
using SELBENOR.ServiceContract.PortalProcessing;
using System;
using System.IO;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    class BuyerInvoicingHandler : IMessageHandlerInbound
    {
        public bool AreYou(string messageType)
        {
            // Exact, case-sensitive comparison, so "buyerinvoicing" or a null type returns false.
            if (messageType == "BuyerInvoicing") { return true; }
            return false;
        }

        public void HandleMessage(LMGMessage message, string queueName, LMGClientConfiguration clientConfiguration)
        {
            //was lesen wir aus den Daten raus?
            OneClickAppsFakturaInfo metadaten = null;
            try
            {
                //metadaten lesen - falls die nicht  lesbar sind, kann die nachricht weitergegeben werden 
                metadaten = new OneClickAppsFakturaInfo();
                metadaten.CreationDate = message.Description.CreationDate;
                Guid guid;

                // TryParse keeps a missing or malformed id from stopping the message. On failure
                // the field is simply left unset and processing continues without it.
                if (Guid.TryParse(message.Description.OrganizationId, out guid))
                {
                    metadaten.OrganizationId = guid;
                }
                if (Guid.TryParse(message.Description.NetworkMemberId, out guid))
                {
                    metadaten.NetworkMemberId = guid;
                }

                // Messages handled here are always flagged as non-ADS.
                metadaten.IsADSMessage = false;
                

            }
            catch (Exception e)
            {
                TraceWorker.TraceException(e, message);
                return;
            }

            // WriteTempFile takes the name by ref and can replace it, so the lambda and the delete
            // use whatever name it leaves. If it returns false, nothing is processed or deleted.
            string filename = Path.GetTempFileName();
            if (MessageHandlerTools.WriteTempFile(message, ref filename))
            {
                MessageHandlerTools.ProcessMessage(message, queueName, 
                    h => h.ProcessBuyerInvoicing(metadaten,clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, filename));
                MessageHandlerTools.DeleteTempFile(filename);
            }
        }
    }
}
