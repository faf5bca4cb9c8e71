/*
 * Picks out the CPM and license message types this handler takes, and turns the message header
 * into CPMSyncMetadaten. It writes the payload to a temp file and hands that file to
 * ProcessCPMSyncRequest through MessageHandlerTools.ProcessMessage. Full and version-change syncs
 * arrive zipped and are unpacked; the other types are written to the file as raw bytes. For a full
 * sync it also raises the processing-time limit and afterwards writes Program.MaxWorkerFails back
 * to the value it read before.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Ionic.Zip;
using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    class CPMSyncRequestHandler : IMessageHandlerInbound
    {
        #region IMessageHandlerInbound Members

        /// <summary>
        /// Maps each accepted message type to its option flag. Two different type names share
        /// LICENSE_CHANGE_EVENT. The dictionary uses the default comparer, so keys match
        /// case-sensitively.
        /// </summary>
        private static Dictionary<string, CPMSyncMetadaten.OptionFlags> _mpMessageSubTypes = new Dictionary<string, CPMSyncMetadaten.OptionFlags>
        {
            {"CpmSyncRequest", CPMSyncMetadaten.OptionFlags.STANDARD},
            {"CpmVersionChangeRequest", CPMSyncMetadaten.OptionFlags.VERSIONCHANGE},
            {"cpm.response.error", CPMSyncMetadaten.OptionFlags.ERROR_RESPONSE},
            {"cpm.response.licenseschangeevent", CPMSyncMetadaten.OptionFlags.LICENSE_CHANGE_EVENT},
            {"selbenor.directory.licenses.changeevent", CPMSyncMetadaten.OptionFlags.LICENSE_CHANGE_EVENT},
            {"selbenor.directory.licenses.stateevent", CPMSyncMetadaten.OptionFlags.LICENSE_STATE_EVENT},
            {"AntiMoneyLaunderingDataForClientRequest", CPMSyncMetadaten.OptionFlags.ANTI_MONEY_DATA_REQUEST}
        };

        public bool AreYou(string messageType)
        {
            // Only exact, case-sensitive matches of the map's keys are accepted.
            return _mpMessageSubTypes.ContainsKey(messageType);
        }

        public void HandleMessage(LMGMessage message, string queueName, Dorrinex.Service.MessageGateway.LegacyClient.LMGClientConfiguration clientConfiguration)
        {
            // Daten anreichern
            var metadaten = new CPMSyncMetadaten();
            // Stays unassigned until the header is read; from there on, a value of 0 means there
            // is nothing to restore.
            int? normalMaxWorkerFails;

            try
            {
                Guid id;
                // A value that is not a valid GUID leaves the property at its default and does not
                // fail the message.
                if (Guid.TryParse(message.MessageId, out id)) metadaten.Id = id;
                if (Guid.TryParse(message.Description.NetworkMemberId, out id)) metadaten.NetworkMemberId = id;
                if (Guid.TryParse(message.Description.OrganizationId, out id)) metadaten.OrganizationId = id;

                metadaten.CreationDate = message.Description.CreationDate;
                // A type missing from the map makes the indexer throw. The catch then traces the
                // error and returns, so the message is never processed.
                metadaten.Options = _mpMessageSubTypes[message.Description.MessageType];
            }
            catch (Exception ex)
            {
                TraceWorker.TraceException(ex, message);
                return;
            }

            normalMaxWorkerFails = 0;
            // GetTempFileName creates an empty file that both branches below overwrite.
            var filename = Path.GetTempFileName();
            // Only STANDARD and VERSIONCHANGE payloads are treated as zip archives.
            if (metadaten.Options != CPMSyncMetadaten.OptionFlags.ERROR_RESPONSE &&
                metadaten.Options != CPMSyncMetadaten.OptionFlags.LICENSE_CHANGE_EVENT &&
                metadaten.Options != CPMSyncMetadaten.OptionFlags.LICENSE_STATE_EVENT &&
                metadaten.Options != CPMSyncMetadaten.OptionFlags.ANTI_MONEY_DATA_REQUEST)
            {
                using (var zip = ZipFile.Read(new MemoryStream(message.Content)))
                {
                    foreach (var entry in zip)
                    {
                        // FileMode.Create truncates the same file for each entry, so only the last
                        // entry's content is left. For an archive with entries A and then B, the
                        // file holds B.
                        using (var file = new FileStream(filename, FileMode.Create, FileAccess.Write))
                        {
                            entry.Extract(file);
                        }
                    }
                }
            }
            else
            {
                // The other four types carry their payload unzipped.
                File.WriteAllBytes(filename, message.Content);
            }

            // A full sync gets a 24-hour processing limit (24 * 60 = 1440 minutes).
            // normalMaxWorkerFails keeps the current worker-fail limit so it can be restored
            // afterwards.
            if (message.Description.MessageType == @"CpmSyncRequest")
            {
                normalMaxWorkerFails = Program.MaxWorkerFails;
                Program.SetMaxProcessingTime(24 * 60); //min
            }

            try
            {
                MessageHandlerTools.ProcessMessage(message, queueName,
                    h => h.ProcessCPMSyncRequest(clientConfiguration._ApplicationData, clientConfiguration._ClientType, metadaten, filename));
            }
            finally
            {
                // The file is removed even when processing throws.
                MessageHandlerTools.DeleteTempFile(filename);
                // normalMaxWorkerFails is 0 for every other type, so the limit is written back only
                // after a CpmSyncRequest.
                if (normalMaxWorkerFails != null && normalMaxWorkerFails != 0)
                    Program.MaxWorkerFails = (int)normalMaxWorkerFails;
            }
        }

        #endregion
    }
}
