/*
 * Turns a compressed message payload, given as a byte array or a file on disk, into a DataSet.
 * Each entry point first reads the data as a plain GZip stream holding DataSet XML. If GZipStream
 * rejects it with InvalidDataException, it falls back to an older layout: a 4-byte prefix, then
 * GZip data holding XmlSerializer output for a DataSet. Decompressed data passes through temporary
 * files named and deleted by MessageHandlerTools, except in FromGZipXmlBytes, which works in
 * memory.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler.Internals
{
    internal static class DataSetExtensions
    {
        /// <summary>
        /// UTF-8 is the encoding forced when FromCompressedXml reads the decompressed legacy XML
        /// back from disk.
        /// </summary>
        private static readonly Encoding XmlEncoding = Encoding.UTF8;

        /// <summary>
        /// Entry point for in-memory payloads. Only InvalidDataException triggers the legacy
        /// fallback, so other errors, such as malformed XML after successful decompression, reach
        /// the caller unchanged.
        /// </summary>
        public static DataSet Unzip(byte[] zippedStreamBuffer)
        {
            try
            {
                return FromGZipXmlBytes(zippedStreamBuffer);
            }
            catch (InvalidDataException)
            {
                return FromCompressedXml(zippedStreamBuffer);
            }
        }

        public static DataSet FromGZipXmlBytes(byte[] zippedStreamBuffer)
        {
            using (var outputStream = new MemoryStream())
            {
                // Read the zipped stream and copy its decoded content to the output stream.
                using (var zipInputStream = new System.IO.Compression.GZipStream(new MemoryStream(zippedStreamBuffer), System.IO.Compression.CompressionMode.Decompress))
                {
                    // The whole uncompressed payload is held in memory before parsing, so memory
                    // use grows with the uncompressed size.
                    zipInputStream.CopyTo(outputStream);

                    // Reset the output stream position to begin reading from. We intentionally don't create an extra C# array here.
                    outputStream.Seek(0, SeekOrigin.Begin);

                    // De-serializing the Dataset
                    var dataSet = new DataSet();
                    // ReadXml expects the DataSet's own XML format, not the XmlSerializer form
                    // that the legacy path deserializes.
                    dataSet.ReadXml(outputStream);
                    return dataSet;
                }
            }
        }

        [System.Obsolete("Use Unzip instead!")]
        public static DataSet FromCompressedXml(byte[] compressedBytes)
        {
            DataSet dataSet = null;
            string tmpFile01 = MessageHandlerTools.GetTempFileName("tmp");
            try
            {
                using (FileStream fs1 = new FileStream(tmpFile01, FileMode.Create))
                {
                    Int32 lngBufferLength = BitConverter.ToInt32(compressedBytes, 0);

                    // Only the bytes after the 4-byte prefix are stored, since they are the GZip
                    // data. A payload shorter than 4 bytes already makes BitConverter.ToInt32
                    // throw above.
                    fs1.Write(compressedBytes, 4, compressedBytes.Length - 4);
                    // Rewinds the file just written so the GZipStream below decompresses it from
                    // its start.
                    fs1.Position = 0;
                    string tmpFile02 = MessageHandlerTools.GetTempFileName("tmp");
                    try
                    {
                        using (FileStream fs2 = File.Create(tmpFile02))
                        {
                            // leaveOpen is not set, so disposing the GZipStream also closes fs1
                            // before the XML is read.
                            using (var gzip = new System.IO.Compression.GZipStream(fs1, System.IO.Compression.CompressionMode.Decompress))
                            {
                                gzip.CopyTo(fs2);
                            }
                        }
                        using (StreamReader sr = new StreamReader(tmpFile02, XmlEncoding))
                        {
                            using (XmlReader xr = XmlReader.Create(sr))
                            {
                                // Uses XmlSerializer rather than DataSet.ReadXml, because this
                                // layout carries the serializer's representation of a DataSet.
                                XmlSerializer x = new XmlSerializer(typeof(DataSet));
                                dataSet = (DataSet)x.Deserialize(xr);
                            }
                        }
                    }
                    finally
                    {
                        // Runs after the readers and fs2 are closed, so the second temp file is
                        // removed whether deserialization succeeds or throws.
                        MessageHandlerTools.DeleteTempFile(tmpFile02);
                    }
                }
            }
            finally
            {
                // Runs after fs1's using block has ended, so the first temp file is closed before
                // it is deleted.
                MessageHandlerTools.DeleteTempFile(tmpFile01);
            }
            return dataSet;
        }

        #region Streamed content

        /// <summary>
        /// Extension on a file path. The file is opened read-only once and the same stream is
        /// shared by both decoding attempts.
        /// </summary>
        public static DataSet UnzipStreamed(this string contentFilePath)
        {
            Stream fileStream = File.Open(contentFilePath, FileMode.Open, FileAccess.Read);
            try
            {
                // The GZip attempt leaves the stream open, so after an InvalidDataException the
                // legacy reader can seek within the same stream and read it again.
                return FromGZipXmlBytesStreamed(fileStream);
            }
            catch (InvalidDataException)
            {
                return FromCompressedXmlStreamed(fileStream);
            }
            finally
            {
                // Closes the file after either attempt, including when both fail.
                fileStream.Dispose();
            }
        }

        public static DataSet FromGZipXmlBytesStreamed(Stream contentStream)
        {
            string decoded = MessageHandlerTools.GetTempFileName("tmp");
            try
            {
                using (FileStream fileStream = File.Open(decoded, FileMode.Create, FileAccess.ReadWrite))
                {
                    // Read the zipped stream and copy its decoded content to a temporary file.
                    contentStream.Seek(0, SeekOrigin.Begin);
                    // leaveOpen true keeps contentStream usable for the caller's fallback. The
                    // Seek above makes the attempt independent of the stream's current position.
                    using (var zipInputStream = new System.IO.Compression.GZipStream(contentStream, System.IO.Compression.CompressionMode.Decompress, true))
                    {
                        zipInputStream.CopyTo(fileStream);
                        // Rewinds the temp file, which stays open so ReadXml can read it.
                        fileStream.Seek(0, SeekOrigin.Begin);
                    }

                    // De-serializing the Dataset
                    var dataSet = new DataSet();
                    dataSet.ReadXml(fileStream);
                    return dataSet;
                }
            }
            finally
            {
                // Executes after the using block has closed the temp file, which also happens when
                // ReadXml throws.
                MessageHandlerTools.DeleteTempFile(decoded);
            }
        }

        [System.Obsolete("Use Unzip instead!")]
        public static DataSet FromCompressedXmlStreamed(Stream contentStream)
        {
            DataSet dataSet = null;
            string tmpFile01 = MessageHandlerTools.GetTempFileName("tmp");
            try
            {
                using (FileStream fs1 = File.Open(tmpFile01, FileMode.Create, FileAccess.ReadWrite))
                {
                    // Skips the same 4-byte prefix that FromCompressedXml drops, by seeking
                    // instead of copying.
                    contentStream.Seek(4, SeekOrigin.Begin);
                    using (var gzip = new System.IO.Compression.GZipStream(contentStream, System.IO.Compression.CompressionMode.Decompress, true))
                    {
                        gzip.CopyTo(fs1);
                        fs1.Seek(0, SeekOrigin.Begin);
                    }

                    // XmlReader.Create on a stream detects the encoding from the data itself,
                    // whereas FromCompressedXml forces UTF-8.
                    using (XmlReader xr = XmlReader.Create(fs1))
                    {
                        XmlSerializer x = new XmlSerializer(typeof(DataSet));
                        dataSet = (DataSet)x.Deserialize(xr);
                    }
                }
            }
            finally
            {
                MessageHandlerTools.DeleteTempFile(tmpFile01);
            }
            return dataSet;
        }

        #endregion
    }
}
