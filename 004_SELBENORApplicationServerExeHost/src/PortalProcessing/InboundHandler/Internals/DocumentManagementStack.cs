/*
 * Exports a document-management DataSet to a folder and serializes objects to XML strings. Each
 * row becomes one XML file, and binary columns become separate files. WriteDocumentStackToDisk
 * treats a table with a single MessageVersion column as a version marker. It sorts every other
 * table into documents or stacks by its columns, and maps each column of a row to an XML element
 * or a side file. CombineWithinFolder builds each per-row path and rejects any path that would
 * resolve outside the destination folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Text;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler.Internals
{
    /// <summary>
    /// Constants with well known table names in the Document Management Data Set
    /// </summary>
    internal class WellKnownDocumentStack_Tables
    {
        public const string StackDataTable = "Table";
        public const string DocumentDataTable = "Table1";
    }

    internal static class InternalClassExtensions
    {
        #region document management

        /// <summary>
        /// Resolves fileName against folder, using the current directory when folder is null or
        /// empty, and returns the full path only if it lies inside that folder. For example, folder
        /// C:\out with Document-7 gives C:\out\Document-7, while ..\Document-7 resolves to
        /// C:\Document-7 and throws InvalidDataException.
        /// </summary>
        private static string CombineWithinFolder(string folder, string fileName)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            // The trailing separator makes the prefix test match whole folder names, so folder
            // C:\out does not accept C:\outer\x.
            string prefix = baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseFull : baseFull + Path.DirectorySeparatorChar;
            string combined = Path.GetFullPath(Path.Combine(baseFull, fileName));
            // Compared ordinally while ignoring case, so C:\OUT\x also passes for folder C:\out.
            if (!combined.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException($"File name '{fileName}' does not resolve to a location inside the destination folder.");
            }
            return combined;
        }

        /// <summary>
        /// Writes one file per row of each table into destinationFolder, which must already exist.
        /// Files with the same name are overwritten, so rows sharing an id leave only the last
        /// row's file.
        /// </summary>
        public static void DocumentManagement_WriteDocumentStackToDisk(this DataSet dataSet, string destinationFolder)
        {
            foreach (DataTable table in dataSet.Tables)
            {
                // A one-column MessageVersion table is not a record table. Only the value in its
                // first row is written, to a file named MessageVersion, so the table needs at
                // least one row.
                if (table.Columns.Count == 1 && table.Columns[0].ColumnName == "MessageVersion")
                {
                    string messageVersionPath = Path.Combine(destinationFolder, "MessageVersion");

                    string content = table.Rows[0][0].ToString();
                    File.WriteAllText(messageVersionPath, content);
                    continue;
                }

                // These two columns decide the kind of table. Any other table is handled as stacks
                // and needs an I_Stack column, or the row lookup below throws.
                bool documentsAsOpposedToStacks = table.Columns.Contains("I_Document") && table.Columns.Contains("Filename");
                foreach (DataRow row in table.Rows)
                {
                    string xmlFilename = "";

                    XElement outputRecord;

                    if (documentsAsOpposedToStacks)
                    {
                        // this is a document rather than a stack
                        outputRecord = new XElement("Document");
                        // Record files carry no extension: for example, Document-42 for I_Document
                        // 42.
                        xmlFilename = CombineWithinFolder(destinationFolder, $"Document-{row["I_Document"].ToString()}");

                    }
                    else
                    {
                        // this is a stack rather than a document
                        outputRecord = new XElement("Stack");
                        xmlFilename = CombineWithinFolder(destinationFolder, $"Stack-{row["I_Stack"].ToString()}");

                    }

                    foreach (DataColumn dataColumn in table.Columns)
                    {
                        // Inside this switch, continue skips the generic element added at the end
                        // of the column loop, while break falls through to it.
                        switch (dataColumn.ColumnName)
                        {
                            case "MetaData":
                                {
                                    // MetaData must hold well-formed XML. A DBNull value becomes
                                    // an empty string, which XDocument.Parse rejects with
                                    // XmlException.
                                    XDocument xDocument = XDocument.Parse(row[dataColumn].ToString());
                                    if (xDocument != null && xDocument.Root != null)
                                    {
                                        // Elements() on a document yields only its root, so the
                                        // whole metadata tree becomes one child of the record.
                                        foreach (XElement metaDataElement in xDocument.Elements())
                                        {
                                            outputRecord.Add(metaDataElement);
                                        }
                                    }
                                }
                                continue;

                            case "Stream":
                                {
                                    // write the contained document itself
                                    string picturePath = CombineWithinFolder(destinationFolder,
                                        $"Document-pic-{row["I_Document"].ToString()}{row["FileExtension"].ToString()}");
                                    
                                    // The bytes are written unchanged. A DBNull value fails the
                                    // cast, so no picture file is written even though its path was
                                    // computed.
                                    byte[] pictureData = row["Stream"] as byte[];
                                    if (pictureData != null)
                                    {
                                        File.WriteAllBytes(picturePath, pictureData);
                                    }
                                }

                                continue;

                            case "AttachmentStream":
                                {
                                    // write the associated re-cognized data
                                    string ocrFilename = CombineWithinFolder(destinationFolder,
                                        $"Document-ocr-{row["I_Document"]}.zip");

                                    // Works like the picture case: the bytes are stored unchanged
                                    // under a .zip name and skipped when the value is not a byte
                                    // array.
                                    byte[] ocrData = row["AttachmentStream"] as byte[];
                                    if (ocrData != null)
                                    {
                                        File.WriteAllBytes(ocrFilename, ocrData);
                                    }
                                }
                                continue;

                            default:
                                {
                                    object raw = row[dataColumn];
                                    // DateTime values use the round-trip "o" format, which keeps
                                    // fractional seconds and the DateTimeKind, instead of the
                                    // culture-dependent ToString below.
                                    if (raw is System.DateTime)
                                    {
                                        outputRecord.Add(new XElement(dataColumn.ColumnName, ((System.DateTime)raw).ToString("o")));
                                        continue;
                                    }
                                }

                                break;
                        }
	
                        // Every remaining column, including I_Document or I_Stack, becomes a child
                        // element holding its ToString text. A DBNull value gives an empty
                        // element.
                        outputRecord.Add(new XElement(dataColumn.ColumnName, row[dataColumn].ToString()));
                    }

                    // XElement.ToString writes the record without an XML declaration.
                    File.WriteAllText(xmlFilename, outputRecord.ToString());
                }
            }
        }

        #endregion



        /// <summary>
        /// serializes a class into its xml representation
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static string ToXml(this object value)
        {
            StringBuilder sb = new StringBuilder();

            // The runtime type chooses the serializer, so a derived instance is written as its own
            // type. A null value throws at GetType.
            var serializer = new XmlSerializer(value.GetType());

            // The writer must be disposed before sb is read, since disposing flushes pending
            // output. Writing to a StringBuilder makes the declaration state utf-16.
            using (var writer = XmlWriter.Create(sb, new XmlWriterSettings() { Indent = true }))
                serializer.Serialize(writer, value);

            return sb.ToString();
        }
    }
}
