/*
 * Every Process* operation of the contract passes its arguments straight to Store. Store's
 * operation parameter is filled by CallerMemberName, so the name of each public method becomes the
 * name of its folder. SetCurrentProcessingInfos keeps queue, message id and type in fields shared
 * by all later calls on the same instance. Store uses those fields only in its trace lines, while
 * ProcessCPMSyncRequest uses the stored message id as its folder name. Each call either returns 0
 * or throws a fault.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.ServiceModel;
using SELBENOR.Foundation.Tools;
using SELBENOR.ServiceContract.Common;
using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.PortalProcessing
{
    /// <summary>
    /// Stores what the inbound handlers hand over in the client's data folder (resolved from
    /// applicationData): each call writes &lt;store&gt;\&lt;operation&gt;\&lt;messageId&gt;\ with the metadata as
    /// DataContract XML (metadata.xml, then metadata.2.xml, … for further calls) and a copy of the given file, and returns 0.
    /// </summary>
    public class PortalMessageProcessing : IPortalMessageProcessing
    {
        /// <summary>
        /// These fields are written only by SetCurrentProcessingInfos and stay null until it is
        /// first called. Every call reads the values from the latest SetCurrentProcessingInfos on
        /// this instance, whatever message it handles.
        /// </summary>
        private string _queueName;
        private string _messageId;
        private string _messageType;

        /// <summary>
        /// Example: a call with messageId "42" writes to &lt;store&gt;\ProcessLoginDokument\42\,
        /// because CallerMemberName supplies the method name.
        /// </summary>
        public int ProcessLoginDokument(LoginDokumentMetadaten metadaten, string applicationData, string clientType, string messageId, string filename)
            => Store(metadaten, applicationData, clientType, messageId, filename);

        public int ProcessPortalnachricht(PortalnachrichtMetadaten metadaten, string applicationData, string clientType, string messageId, string filename)
            => Store(metadaten, applicationData, clientType, messageId, filename);

        public int ProcessBelegstapel(BelegstapelMetadaten metadaten, string applicationData, string clientType, string messageId, string filename)
            => Store(metadaten, applicationData, clientType, messageId, filename);

        public int ProcessPortalTermin(PortalTerminMetadaten metadaten, string applicationData, string clientType, string messageId, string filename)
            => Store(metadaten, applicationData, clientType, messageId, filename);

        public int ProcessPortalDaten(PortaldatenMetadaten metadaten, string applicationData, string clientType, string messageId, string filename)
            => Store(metadaten, applicationData, clientType, messageId, filename);

        /// <summary>
        /// The file parameter has a different name here but is copied the same way.
        /// </summary>
        public int ProcessKassenbuchReport(PortaldatenMetadaten metadaten, string applicationData, string clientType, string messageId, string messageContentFilePath)
            => Store(metadaten, applicationData, clientType, messageId, messageContentFilePath);

        public int ProcessDategoMessage(DategoMessageMetadaten metadaten, string applicationData, string clientType, string messageId, string filename)
            => Store(metadaten, applicationData, clientType, messageId, filename);

        public int ProcessDategoMessageLohn(DategoMessageLohnMetadaten metadaten, string applicationData, string clientType, string messageId, string filename)
            => Store(metadaten, applicationData, clientType, messageId, filename);

        public int ProcessMarketplaceResponseMessage(MarketplaceResponseMetadaten metadaten, string applicationData, string clientType, string messageId, string filename)
            => Store(metadaten, applicationData, clientType, messageId, filename);

        /// <summary>
        /// The whole array is written as one XML document of the array type, not one file per
        /// element.
        /// </summary>
        public int ProcessPortalBenutzerSynchronisation(PortalBenutzerSynchronisationMetadaten[] metadatenArray, string applicationData, string clientType, string messageId, string filename)
            => Store(metadatenArray, applicationData, clientType, messageId, filename);

        /// <summary>
        /// This method and ProcessBuyerInvoicing take the same type but store under separate
        /// folders named after each method.
        /// </summary>
        public int ProcessOneClickAppsFakturaDaten(OneClickAppsFakturaInfo fakturaInfo, string applicationData, string clientType, string messageId, string filename)
            => Store(fakturaInfo, applicationData, clientType, messageId, filename);

        public int ProcessBuyerInvoicing(OneClickAppsFakturaInfo fakturaInfo, string applicationData, string clientType, string messageId, string filename)
            => Store(fakturaInfo, applicationData, clientType, messageId, filename);

        public int ProcessDruckdienstleisterFakturaDaten(DruckdienstleisterFakturaInfo fakturaInfo, string applicationData, string clientType, string messageId, string filename)
            => Store(fakturaInfo, applicationData, clientType, messageId, filename);

        /// <summary>
        /// Returns true only when applicationData resolves and the resolved folder already exists;
        /// clientType is not used. Store needs this same condition, so false here means a Store
        /// call would throw.
        /// </summary>
        public bool CheckDBConnection(string applicationData, string clientType)
        {
            return ResolveStore(applicationData, out var store) && Directory.Exists(store);
        }

        public bool SetCurrentProcessingInfos(string queueName, string messageId, string messageType)
        {
            _queueName = queueName;
            _messageId = messageId;
            _messageType = messageType;
            return true;
        }

        /// <summary>
        /// With null metadata, Store writes no metadata file, only the folder and the copy of the
        /// file.
        /// </summary>
        public int ProcessOnPremiseRecall(string applicationData, string clientType, string messageId, string filename)
            => Store(null, applicationData, clientType, messageId, filename);

        public int ProcessCommunicationEvent(string applicationData, string clientType, string messageId, string filename)
            => Store(null, applicationData, clientType, messageId, filename);

        public int ProcessDocumentUploadEvent(string applicationData, string clientType, string messageId, string filename)
            => Store(null, applicationData, clientType, messageId, filename);

        public int ProcessLocalError(LocalErrorMetadaten metadaten, string applicationData, string clientType, string messageId, string filename)
            => Store(metadaten, applicationData, clientType, messageId, filename);

        /// <summary>
        /// The call carries no message id: the one given to SetCurrentProcessingInfos names the folder.
        /// </summary>
        public int ProcessCPMSyncRequest(string applicationData, string clientType, CPMSyncMetadaten metadata, string filename)
            => Store(metadata, applicationData, clientType, _messageId, filename);

        public int ProcessDigitalTaxFileEvent(string applicationData, string clientType, string messageId, string filename)
            => Store(null, applicationData, clientType, messageId, filename);

        public int ProcessUndeliveredMailResponseEvent(string applicationData, string clientType, string messageId, string filename)
            => Store(null, applicationData, clientType, messageId, filename);

        public int ProcessPayrollMessage(PayrollMetadaten metadaten, string applicationData, string clientType, string messageId, string filename)
            => Store(metadaten, applicationData, clientType, messageId, filename);

        public int ProcessFinanzmanagerMessage(FinanzmanagerMetadaten metadaten, string applicationData, string clientType, string messageId, string filename)
            => Store(metadaten, applicationData, clientType, messageId, filename);

        /// <summary>
        /// The dictionary is written as metadata through DataContractSerializer for
        /// Dictionary&lt;string, string&gt;.
        /// </summary>
        public int ProcessInvoiceResponse(string applicationData, string clientType, string messageId, string filename, Dictionary<string, string> indexJson)
            => Store(indexJson, applicationData, clientType, messageId, filename);

        public int ProcessSignatureNotificationEvent(string applicationData, string clientType, string messageId, string filename)
            => Store(null, applicationData, clientType, messageId, filename);

        public int ProcessSignatureSignerNotificationEvent(string applicationData, string clientType, string messageId, string filename)
            => Store(null, applicationData, clientType, messageId, filename);

        public int ProcessOrganizationDetailsUpdate(string applicationData, string clientType, string messageId, string filename)
            => Store(null, applicationData, clientType, messageId, filename);

        /// <summary>
        /// "&lt;logicalPath&gt;|&lt;dbName&gt;" gives the folder &lt;logicalPath&gt;\&lt;dbName&gt;, "…DataPath=&lt;dir&gt;" gives &lt;dir&gt;.
        /// </summary>
        private static bool ResolveStore(string applicationData, out string store)
        {
            // Set first so the out value is null on every false return.
            store = null;
            // A null applicationData is rejected here without calling the helper.
            if (applicationData == null || !HelperFunctions.ResolveConnectionString(applicationData, out var logicalPath, out var dbName))
                return false;
            // Path.Combine adds the separator: logicalPath "C:\Data" and dbName "M1" give
            // "C:\Data\M1".
            store = Path.Combine(logicalPath, dbName);
            return true;
        }

        /// <summary>
        /// Writes the metadata (if any) and a copy of the file (if named and present) to &lt;store&gt;\&lt;operation&gt;\&lt;messageId&gt;\.
        /// A failure reaches the caller as a SELBENORServiceFault.
        /// </summary>
        private int Store(object metadata, string applicationData, string clientType, string messageId, string filename,
            [CallerMemberName] string operation = null)
        {
            // Resolving, creating the folder, serializing and copying all run inside the try, so
            // any failure becomes a fault.
            try
            {
                // The store folder itself is never created; only the folders below an existing
                // store are.
                if (!ResolveStore(applicationData, out var store) || !Directory.Exists(store))
                    throw new DirectoryNotFoundException($"No data folder for \"{applicationData}\"");

                // A null messageId makes Path.Combine throw ArgumentNullException, which the catch
                // turns into a fault like any other error.
                var folder = Path.Combine(store, operation, messageId);
                // CreateDirectory does nothing when the folder exists, so repeated calls for the
                // same operation and message share one folder.
                Directory.CreateDirectory(folder);
                if (metadata != null)
                {
                    var metadataFile = Path.Combine(folder, "metadata.xml");
                    // Probes names until one is free. With metadata.xml and metadata.2.xml
                    // present, call goes 2 then 3, and the file is metadata.3.xml.
                    for (int call = 2; File.Exists(metadataFile); call++) // a further call of the operation for this message
                        metadataFile = Path.Combine(folder, $"metadata.{call}.xml");
                    // The serializer is built from the runtime type, so arrays and dictionaries
                    // are written as their own types. File.Create never overwrites here because
                    // the probe picked a free name.
                    using (var stream = File.Create(metadataFile))
                        new DataContractSerializer(metadata.GetType()).WriteObject(stream, metadata);
                }
                // A missing file is skipped without error. The copy keeps only the file name and
                // overwrites a file of that name from an earlier call.
                if (!string.IsNullOrEmpty(filename) && File.Exists(filename)) // a handler may name a file for the processor to write
                    File.Copy(filename, Path.Combine(folder, Path.GetFileName(filename)), true);

                // The trace shows the stored _messageId, which need not equal the messageId
                // argument that named the folder.
                Traces.Default.Trace(TraceEventType.Information, TraceMessage.Build(operation,
                    $"Queue={_queueName}, Message={_messageId}, Type={_messageType}, Client={HelperFunctions.ResolveConnectionType(clientType)}: stored in {folder}"));
                return 0;
            }
            catch (Exception ex)
            {
                Traces.Default.TraceException(TraceEventType.Error, ExceptionMessage.Build(operation,
                    $"Queue={_queueName}, Message={_messageId}, Type={_messageType}", ex));
                // The caller receives a FaultException carrying the original exception and its
                // message, not the raw exception.
                throw new FaultException<SELBENORServiceFault>(new SELBENORServiceFault(ex), ex.Message);
            }
        }
    }
}
