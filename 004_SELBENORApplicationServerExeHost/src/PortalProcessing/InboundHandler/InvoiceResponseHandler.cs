/*
 * Unpacks an invoice-response message whose content is a zip archive into a fresh temporary folder
 * and reads the archive's index.json into a flat string dictionary. It then hands the zip path and
 * that dictionary to the invoice-response processor through MessageHandlerTools.ProcessMessage.
 * HandleMessage fixes the order: write the content to a temp file, create the folder, extract,
 * read the index, add the reserved keys, then process. The two fields hold per-message state, and
 * the finally block removes the temp file and the folder whether processing succeeded or threw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Dorrinex.Service.MessageGateway.LegacyClient;
using Ionic.Zip;
using Newtonsoft.Json.Linq;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    /// <summary>
    /// Handler class for messages with responses to the invoice
    /// </summary>
    class InvoiceResponseHandler : IMessageHandlerInbound
    {
        /// <summary>
        /// Unique folder created per message by CreateTempFolder; ExtractZipFile, ReadIndexJson and
        /// DeleteTempFolder all work on it.
        /// </summary>
        private string _tempFolder;
        private Dictionary<string, string> _indexJson;

        /// <summary>
        /// Determines whether this instance handles the message.
        /// </summary>
        /// <param name="messageType">Request type</param>
        public bool AreYou(string messageType)
        {
            return messageType == "invoice_response";
        }

        /// <summary>
        /// Routes the message to the appropriate processor and conducts post-processing
        /// </summary>
        /// <param name="message">LMG message</param>
        /// <param name="queueName">Message queue name</param>
        /// <param name="clientConfiguration">Connected LMG client</param>
        public void HandleMessage(LMGMessage message, string queueName, LMGClientConfiguration clientConfiguration)
        {
            var tempFileName = Path.GetTempFileName();
            try
            {
                // A new dictionary per message, so keys from an earlier message never carry over
                // into this one.
                _indexJson = new Dictionary<string, string>();
                File.WriteAllBytes(tempFileName, message.Content);

                CreateTempFolder();
                ExtractZipFile(tempFileName);
                ReadIndexJson();

                // The reserved keys are added after the index is read; Dictionary.Add throws if
                // index.json already has a property with one of these names.
                _indexJson.Add("__tempFileName", tempFileName);
                _indexJson.Add("__tempFolder", _tempFolder);
                _indexJson.Add("__messageId", message.MessageId);

                MessageHandlerTools.ProcessMessage(message, queueName, h => h.ProcessInvoiceResponse(clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, tempFileName, _indexJson));
            }
            finally
            {
                if (!string.IsNullOrEmpty(tempFileName))
                {
                    MessageHandlerTools.DeleteTempFile(tempFileName);
                }
                DeleteTempFolder();
            }
        }

        private void ReadIndexJson()
        {
            // Searches subfolders too and uses the first path returned, so an archive with several
            // index.json files yields only one of them.
            var indexFiles = Directory.GetFiles(_tempFolder, "index.json", SearchOption.AllDirectories);
            if (indexFiles.Length == 0)
            {
                throw new Exception($@"Die Datei ""index.json"" konnte im temporären Verzeichnis ""{_tempFolder}"" nicht gefunden werden.");
            }

            var jsonString = File.ReadAllText(indexFiles[0]);
            var j = JObject.Parse(jsonString);
            foreach (var property in j.Properties())
            {
                // Nested objects or arrays become their JSON text; plain values become their
                // string form.
                _indexJson.Add(property.Name, property.Value.ToString());
            }

            // An empty object such as {} counts as unreadable.
            if (_indexJson.Count == 0)
            {
                throw new Exception($@"Die Datei ""index.json"" im temporären Verzeichnis ""{_tempFolder}"" konnte nicht gelesen werden.");
            }
        }

        private void ExtractZipFile(string filename)
        {
            // The trailing separator makes the prefix check below reject sibling folders whose
            // names merely start with the same text.
            var baseFolder = Path.GetFullPath(_tempFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (var zip = ZipFile.Read(filename))
            {
                foreach (var entry in zip)
                {
                    var targetPath = Path.GetFullPath(Path.Combine(baseFolder, entry.FileName));
                    // An entry whose resolved path leaves the folder, for example through ..
                    // segments, aborts extraction; entries before it have already been written.
                    if (!targetPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception($@"Der Eintrag ""{entry.FileName}"" liegt außerhalb des temporären Verzeichnisses ""{_tempFolder}"".");
                    }
                    entry.Extract(_tempFolder, ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }

        private void CreateTempFolder()
        {
            // A new GUID per call keeps the folders of different messages apart.
            _tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(_tempFolder);
            if (!Directory.Exists(_tempFolder))
            {
                throw new Exception($@"Das temporäre Verzeichnis ""{_tempFolder}"" konnte nicht erstellt werden.");
            }
        }

        private void DeleteTempFolder()
        {
            if (!Directory.Exists(_tempFolder))
            {
                return;
            }

            try
            {
                Directory.Delete(_tempFolder, recursive: true);
            }
            catch (Exception ex)
            {
                // Delete failures are only traced as warnings, so cleanup in the finally block
                // never replaces an exception thrown by processing.
                TraceWorker.Trace(TraceEventType.Warning, nameof(DeleteTempFolder), @"Temporäres Verzeichnis ""{0}"" konnte nicht gelöscht werden: {1} {2}", _tempFolder, ex.GetType().Name, ex.Message);
            }
        }
    }
}
