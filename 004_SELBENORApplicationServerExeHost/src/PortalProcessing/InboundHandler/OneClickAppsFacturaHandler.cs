/*
 * Stores an invoice-detail message's content under the portal backup profile, writes its
 * description beside it as a .hdr file, and passes metadata built from the description plus the
 * content path to the OneClickApps invoice processor. A failure while building the metadata or
 * writing the header is traced and ends handling without processing. The processing-time limit is
 * set around the call, and the worker fail count is restored afterwards.
 */
using System;
using Dorrinex.Configuration;
using Dorrinex.Framework.Base;
using Dorrinex.Service.MessageGateway.LegacyClient;
using Dorrinex.ServiceFoundation.IO;
using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    /// <summary>
    /// Handler class for invoice messages from the "OneClickApps" ports client
    /// </summary>
    class OneClickAppsFacturaHandler : IMessageHandlerInbound
    {
        /// <summary>
        /// Determines whether this instance handles the message.
        /// </summary>
        /// <param name="messageType">Request type</param>
        public bool AreYou(string messageType)
        {
            return messageType == "InvoiceDetail";
        }

        /// <summary>
        /// Routes the message to the appropriate processor and conducts post-processing
        /// </summary>
        /// <param name="message">LMG message</param>
        /// <param name="queueName">Message queue name</param>
        /// <param name="clientConfiguration">Connected LMG client</param>
        public void HandleMessage(LMGMessage message, string queueName, LMGClientConfiguration clientConfiguration)
        {
            OneClickAppsFakturaInfo metadaten = null;
            try
            {
                // A missing description throws here and is traced, so the message is dropped
                // before any file is written.
                metadaten = new OneClickAppsFakturaInfo();
                metadaten.CreationDate = message.Description.CreationDate;
                metadaten.IsADSMessage = false;
                metadaten.MessageSubtype = (int)DocumentMessageType.SCMessageType_Freetext;
            }
            catch (Exception ex)
            {
                TraceWorker.TraceException(ex, message);
                return;
            }

            IProfileProvider profileProvider = ProfileHelper.GetDefaultProfileProvider();
            string sPath = "AOC-Faktura\\Backup\\";

            ProfileContext profileContext = new ProfileContext(ProfileType.PortalSicherungsablage, ModuleNumber.None, sPath);
            // The file name is the message id plus .content, placed under the AOC-Faktura\Backup\
            // profile path.
            string sContentFilename = message.MessageId + ".content";
            string filename = profileProvider.GetLocalFileForResource(profileContext, sContentFilename).FullPath;

            // A preset path is passed here rather than an empty string.
            if (MessageHandlerTools.WriteTempFile(message, ref filename) == false)
            {
                return;
            }

            try
            {
                // The header sits next to the content file as <name>.content.hdr; neither file is
                // deleted in this handler.
                FileHelper.SerializeDataContract(filename + ".hdr", message.Description);
            }
            catch (Exception ex)
            {
                TraceWorker.TraceException(ex, message);
                return;
            }

            // Read before SetMaxProcessingTime and written back in finally, so the value is
            // restored even if processing throws.
            int normalMaxWorkerFails = Program.MaxWorkerFails;
            Program.SetMaxProcessingTime(60);
            try
            {
                MessageHandlerTools.ProcessMessage(message, queueName, h => h.ProcessOneClickAppsFakturaDaten(metadaten, clientConfiguration._ApplicationData,
                    clientConfiguration._ClientType, message.MessageId, filename));
            }
            finally
            {
                Program.MaxWorkerFails = normalMaxWorkerFails;
            }
        }
    }
}
