/*
 * Handles "documentstack" messages by reading the stack metadata out of the zipped content and
 * passing it, with the content file path, to ProcessBelegstapel. When the message has no content
 * file, HandleMessage writes the content to a temp file and calls itself once with that path. It
 * then deletes the file and clears the path again. ReadMetaData takes the stack fields from the
 * single row of the stack table, and the receipt type from the first document row's
 * AccountingMetadata XML. A missing stack id or any read error is traced and the message goes
 * unprocessed. Out-of-memory errors are reported through HandlerResult.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Xml.Linq;
using SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler.Internals;
using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    /// <summary>
    /// Handles document stacks. A large stack's content stays at ContentFilePath and is handed on
    /// directly, with no temp copy; a small one's content is first written to a temp file.
    /// </summary>
    class DocumentManagementHandler : IMessageHandlerInbound
    {
        #region Constructors


        #endregion
        
        #region IMessageHandlerInbound Members

        public bool AreYou(string messageType)
        {
            if (messageType == "documentstack") return true;

            return false;
        }

        public void HandleMessage(LMGMessage message, string queueName, Dorrinex.Service.MessageGateway.LegacyClient.LMGClientConfiguration clientConfiguration)
        {
            // The queue worker hands over a content file only for large messages; a small one is written to a temp file first.
            if (string.IsNullOrEmpty(message.ContentFilePath))
            {
                string contentFilePath = "";
                // If the temp file cannot be written, the message is dropped without processing.
                if (!MessageHandlerTools.WriteTempFile(message, ref contentFilePath)) return;
                message.ContentFilePath = contentFilePath;
                try
                {
                    // The path is set now, so this nested call takes the branch below and does not
                    // recurse again.
                    HandleMessage(message, queueName, clientConfiguration);
                }
                finally
                {
                    MessageHandlerTools.DeleteTempFile(contentFilePath);
                    // Resets the path so the message no longer points at the deleted file.
                    message.ContentFilePath = null;
                }
                return;
            }
            BelegstapelMetadaten metadaten = null;
            try
            {
                DataSet ds = message.ContentFilePath.UnzipStreamed();
                metadaten = ReadMetaData(ds);
                // StapelId stays Guid.Empty when the stack table is missing or has more or fewer
                // than one row, or when I_Stack is null or not a GUID. The throw sends all these
                // cases to the general catch below.
                if (metadaten.StapelId == Guid.Empty)
                    throw new Exception("DocumentHandler: Failed to load Stack Metadata...");

                if (!string.IsNullOrEmpty(message.Description.NetworkMemberId))
                {
                    // A NetworkMemberId that is not a valid GUID throws and is handled by the
                    // general catch.
                    metadaten.NetworkMemberId = Guid.Parse(message.Description.NetworkMemberId);
                }
            }
            catch (OutOfMemoryException e)
            {
                TraceWorker.TraceException(e, message);
                // Sets HandlerResult so the caller can tell an out-of-memory failure apart from
                // other failures.
                message.HandlerResult = HandlerResultType.OutOfMemory;
                return;
            }
            catch (Exception e)
            {
                TraceWorker.TraceException(e, message);
                // UnzipStreamed or parsing may wrap an out-of-memory error, so the inner exception
                // is checked as well.
                if (e.InnerException is OutOfMemoryException)
                    message.HandlerResult = HandlerResultType.OutOfMemory;

                return;
            }

            MessageHandlerTools.ProcessMessage(message, queueName,
                h => h.ProcessBelegstapel(metadaten, clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, message.ContentFilePath));
        }

        #endregion

        /// <summary>
        /// Any value that is null or cannot be parsed leaves its field at the default; only the
        /// caller's StapelId check rejects the result. Missing Title or DocumentType columns, or
        /// malformed MetaData XML, throw to the caller.
        /// </summary>
        private BelegstapelMetadaten ReadMetaData(DataSet dataSet)
        {
            var metadaten = new BelegstapelMetadaten();
            
            if (dataSet.Tables.Contains(WellKnownDocumentStack_Tables.StackDataTable))
            {
                var dTable = dataSet.Tables[WellKnownDocumentStack_Tables.StackDataTable];
                // Exactly one stack row is needed. With zero or several rows, no field is set and
                // the columns and all row values are written to the trace instead.
                if (dTable.Rows.Count == 1)
                {
                    var row = dTable.Rows[0];
                    if (row != null)
                    {
                        if (!row.IsNull("I_Stack"))
                        {
                            Guid id;
                            if (Guid.TryParse(row["I_Stack"].ToString(), out id))
                            {
                                metadaten.StapelId = id;
                            }
                        }

                        if (!row.IsNull("I_Organization"))
                        {
                            Guid id;
                            if (Guid.TryParse(row["I_Organization"].ToString(), out id))
                            {
                                metadaten.OrganizationId = id;
                            }
                        }

                        if (!row.IsNull("StackDate"))
                        {
                            DateTime date;
                            // DateTime.TryParse reads the text in the current culture.
                            if (DateTime.TryParse(row["StackDate"].ToString(), out date))
                            {
                                metadaten.Belegstapeldatum = date;
                            }
                        }

                        if (!row.IsNull("CreatedOn"))
                        {
                            DateTime date;
                            if (DateTime.TryParse(row["CreatedOn"].ToString(), out date))
                            {
                                metadaten.Erstellung = date;
                            }
                        }

                        // A DBNull value turns into an empty string here, not null.
                        metadaten.Bezeichnung = row["Title"].ToString();

                        metadaten.SachbereichId = row["DocumentType"].ToString();
                    }
                }
                else
                {
                    TraceWorker.Trace(TraceEventType.Information, GetType().Name, "DataTable <{0}>: RowCount={1}", WellKnownDocumentStack_Tables.StackDataTable, dTable.Rows.Count);
                    foreach (DataColumn column in dTable.Columns)
                    {
                        TraceWorker.Trace(TraceEventType.Information, GetType().Name, "Col: {0}, {1}\n", column.ColumnName, column.DataType);
                    }

                    foreach (DataRow row in dTable.Rows)
                    {
                        TraceWorker.Trace(TraceEventType.Information, GetType().Name, "Row:\n");
                        foreach (var columnValue in row.ItemArray)
                        {
                            TraceWorker.Trace(TraceEventType.Information, GetType().Name, "RowValue: {0}\n", columnValue);
                        }
                        TraceWorker.Trace(TraceEventType.Information, GetType().Name, "------------\n");
                    }
                }
            }
            else
            {
                TraceWorker.Trace( TraceEventType.Information, GetType().Name, "DataTable <{0}>: not found in DataSet", WellKnownDocumentStack_Tables.StackDataTable);
            }

            if (dataSet.Tables.Contains(WellKnownDocumentStack_Tables.DocumentDataTable))
            {
                var dTable = dataSet.Tables[WellKnownDocumentStack_Tables.DocumentDataTable];
                // Only the first document row is read, even when there are several.
                if (dTable.Rows.Count >= 1)
                {
                    var row = dTable.Rows[0];
                    if (row != null)
                    {
                        if (dTable.Columns.Contains("MetaData") && !row.IsNull("MetaData"))
                        {
                            var metadatenXml = XDocument.Parse(row["MetaData"].ToString());
                            // Element on an XDocument returns the root only when the root's name
                            // is AccountingMetadata; otherwise the receipt type stays unset.
                            var metadatenElement = metadatenXml.Element("AccountingMetadata");
                            if (metadatenElement != null)
                            {
                                metadaten.ReceiptType = metadatenElement.Element("ReceiptType")?.Value;
                            }
                        }
                    }
                }
                else
                {
                    TraceWorker.Trace(TraceEventType.Information, GetType().Name, "DataTable <{0}>: RowCount={1}", WellKnownDocumentStack_Tables.DocumentDataTable, dTable.Rows.Count);
                }
            }
            else
            {
                TraceWorker.Trace(TraceEventType.Information, GetType().Name, "DataTable <{0}>: not found in DataSet", WellKnownDocumentStack_Tables.DocumentDataTable);
            }

            return metadaten;
        }
    }
}
